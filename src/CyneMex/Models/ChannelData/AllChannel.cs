/*
 * Keeps the current setting of five fixed output channels in static ChannelData slots and converts
 * between a single numeric option code and those boolean flags. SetChannelDdata turns a code from
 * 1 to 9 into a fresh ChannelData with exactly one flag set and replaces the whole slot.
 * GetDetailsData reads a slot back as a pair of numbers: the group, which is light or vibration,
 * and the option within that group. The two methods number options differently, so a value written
 * is not the value read back. Because the slots are static, every caller shares the same five
 * settings.
 */
namespace CyneMex.Models.ChannelData
{
    public static class AllChannel
    {
        /// <summary>
        /// Each slot starts from the parameterless constructor, so isNull is true and
        /// GetDetailsData returns null for it until SetChannelDdata replaces it. The setters are
        /// public, so other code can also assign a ChannelData with several flags set.
        /// </summary>
        public static ChannelData channel1 { get; set; } = new ChannelData();
        public static ChannelData channel2 { get; set; } = new ChannelData();
        public static ChannelData channel3 { get; set; } = new ChannelData();
        public static ChannelData channel4 { get; set; } = new ChannelData();
        public static ChannelData channel5 { get; set; } = new ChannelData();

        /// <summary>
        /// 返回通道开启了哪些选项，没有开启任何选项返回空。
        /// <para> 灯光：null/1 2 3 </para> <br/>
        /// <para> 震动：null/1 2 3 4 5 6 </para> <br/>
        /// <para> 单位：震动返回 震动2，不开启震动返回 灯光1 。</para><br/>
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static int[] GetDetailsData(int channel)
        {
            // result stays null and is returned in three cases: a channel number outside 1 to 5, a
            // slot whose isNull is true, or a slot where no flag in the selected group is set. An
            // example of the last case is Vibrator true with all six vibration flags false.
            int[] result = null;
            // All five cases run the same logic against channel1 to channel5, so a change to one
            // case has to be copied to the other four.
            switch (channel)
            {
                case 1:
                    // isNull is true for a slot still holding the parameterless-constructor
                    // object, or for one where the public property was set directly.
                    if (channel1.isNull == true) { return result; }
                    // The first element depends only on Vibrator. The value 2 selects the
                    // vibration flags and 1 selects the light flags, so a slot with Vibrator false
                    // never reports a vibration option even if one of those flags is set.
                    int vibrator1 = channel1.Vibrator ? 2 : 1;
                    // ddata is declared only here, because all switch sections share one scope and
                    // the later cases reuse this variable.
                    int ddata = 0;
                    if (vibrator1 == 1)
                    {
                        // Light options are tested in a fixed order: slow red gives 1, fast green
                        // gives 2 and light close gives 3. The first true flag wins, so with both
                        // IsSlowRed and IsFastGreen set the result is [1, 1]. In terms of
                        // SetChannelDdata codes, 6 reads back as [1, 1], 7 as [1, 2] and 9 as [1,
                        // 3].
                        if(channel1.IsSlowRed) { ddata = 1; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsFastGreen) { ddata = 2; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsLightClose) { ddata = 3; return new int[] { vibrator1, ddata }; }
                    }
                    else
                    {
                        // Vibration options are tested in a fixed order from TC = 1 to close = 6,
                        // and the first true flag wins. Codes 1 to 5 read back with the same
                        // option number, but code 8 reads back as 6. For example,
                        // SetChannelDdata(1, 8) followed by GetDetailsData(1) returns [2, 6].
                        if(channel1.IsTc) { ddata = 1; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsAbs) { ddata = 2; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsDh) { ddata = 3; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsBs) { ddata = 4; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsClutchSemiLinkageVibration) { ddata = 5; return new int[] { vibrator1, ddata }; }
                        if(channel1.IsVibratorClose) { ddata = 6; return new int[] { vibrator1, ddata }; }
                    }
                    // Reaching this break means no flag in the selected group was set, so control
                    // falls through to return null.
                    break;
                case 2:
                    if (channel2.isNull == true) { return result; }
                    int vibrator2 = channel2.Vibrator ? 2 : 1;
                    // ddata is assigned here rather than declared, because case 1 already declares
                    // it in the same switch block and declaring it again would not compile.
                    // Definite assignment still requires this section to give it a value of its
                    // own.
                    ddata = 0;
                    if (vibrator2 == 1)
                    {
                        if (channel2.IsSlowRed) { ddata = 1; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsFastGreen) { ddata = 2; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsLightClose) { ddata = 3; return new int[] { vibrator2, ddata }; }
                    }
                    else
                    {
                        if (channel2.IsTc) { ddata = 1; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsAbs) { ddata = 2; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsDh) { ddata = 3; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsBs) { ddata = 4; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsClutchSemiLinkageVibration) { ddata = 5; return new int[] { vibrator2, ddata }; }
                        if (channel2.IsVibratorClose) { ddata = 6; return new int[] { vibrator2, ddata }; }
                    }
                    break;
                case 3:
                    if (channel3.isNull == true) { return result; }
                    int vibrator3 = channel3.Vibrator ? 2 : 1;
                    ddata = 0;
                    if (vibrator3 == 1)
                    {
                        if (channel3.IsSlowRed) { ddata = 1; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsFastGreen) { ddata = 2; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsLightClose) { ddata = 3; return new int[] { vibrator3, ddata }; }
                    }
                    else
                    {
                        if (channel3.IsTc) { ddata = 1; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsAbs) { ddata = 2; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsDh) { ddata = 3; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsBs) { ddata = 4; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsClutchSemiLinkageVibration) { ddata = 5; return new int[] { vibrator3, ddata }; }
                        if (channel3.IsVibratorClose) { ddata = 6; return new int[] { vibrator3, ddata }; }
                    }
                    break;
                case 4:
                    if (channel4.isNull == true) { return result; }
                    int vibrator4 = channel4.Vibrator ? 2 : 1;
                    ddata = 0;
                    if (vibrator4 == 1)
                    {
                        if (channel4.IsSlowRed) { ddata = 1; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsFastGreen) { ddata = 2; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsLightClose) { ddata = 3; return new int[] { vibrator4, ddata }; }
                    }
                    else
                    {
                        if (channel4.IsTc) { ddata = 1; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsAbs) { ddata = 2; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsDh) { ddata = 3; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsBs) { ddata = 4; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsClutchSemiLinkageVibration) { ddata = 5; return new int[] { vibrator4, ddata }; }
                        if (channel4.IsVibratorClose) { ddata = 6; return new int[] { vibrator4, ddata }; }
                    }
                    break;
                case 5:
                    if (channel5.isNull == true) { return result; }
                    int vibrator5 = channel5.Vibrator ? 2 : 1;
                    ddata = 0;
                    if (vibrator5 == 1)
                    {
                        if (channel5.IsSlowRed) { ddata = 1; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsFastGreen) { ddata = 2; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsLightClose) { ddata = 3; return new int[] { vibrator5, ddata }; }
                    }
                    else
                    {
                        if (channel5.IsTc) { ddata = 1; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsAbs) { ddata = 2; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsDh) { ddata = 3; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsBs) { ddata = 4; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsClutchSemiLinkageVibration) { ddata = 5; return new int[] { vibrator5, ddata }; }
                        if (channel5.IsVibratorClose) { ddata = 6; return new int[] { vibrator5, ddata }; }
                    }
                    break;
            }
            // Reached for channel numbers outside 1 to 5 and for slots where no flag in the
            // selected group matched.
            return result;
        }
        /// <summary>
        /// 通道数据换算  指定通道写入指定数值，不支持组合数据，支持数值如下：
        /// <para> 震动：1 TC / 2 ABS / 3 DH / 4 BS / 5 离合半联动 / 8 关闭震动 </para>
        /// <para> 灯光：6 慢闪红 / 7 快闪绿 / 9 关闭灯光 </para>
        /// </summary>
        /// <param name="channel">1 - 5</param>
        /// <param name="val">1 - 9</param>
        public static void SetChannelDdata(int channel, int val)
        {
            // Replaces the selected slot with a brand-new ChannelData instead of changing flags,
            // so a channel only ever holds one option. Writing a light code therefore also clears
            // any vibration option on that channel, and the reverse is true too. A channel outside
            // 1 to 5 or a val outside 1 to 9 leaves every slot unchanged and reports no error.
            switch (channel)
            {
                case 1:
                    // Codes 1 to 5 and 8 use the seven-argument constructor with Vibrator true and
                    // a single flag set. Those flags are TC for 1, ABS for 2, DH for 3 and BS for
                    // 4; code 5 sets the last argument, which is clutch semi-linkage, and code 8
                    // sets the sixth argument, which closes vibration. Codes 6, 7 and 9 use the
                    // four-argument constructor with Light true, whose arguments after Light are
                    // IsFastGreen, IsSlowRed and IsLightClose in that order. So code 6 sets slow
                    // red, code 7 sets fast green and code 9 sets light close.
                    if (val == 1) { channel1 = new ChannelData(true, true, false, false, false, false, false); }
                    else if (val == 2) { channel1 = new ChannelData(true, false, true, false, false, false, false); }
                    else if (val == 3) { channel1 = new ChannelData(true, false, false, true, false, false, false); }
                    else if (val == 4) { channel1 = new ChannelData(true, false, false, false, true, false, false); }
                    else if (val == 5) { channel1 = new ChannelData(true, false, false, false, false, false, true); }

                    else if(val == 6) { channel1 = new ChannelData(true, false, true, false); }
                    else if(val == 7) { channel1 = new ChannelData(true, true, false, false); }
                    else if(val == 8) { channel1 = new ChannelData(true, false, false, false, false, true, false); }
                    else if(val == 9) { channel1 = new ChannelData(true, false, false, true);}
                    break;
                // Cases 2 to 5 repeat the channel 1 mapping exactly, each against its own slot.
                case 2:

                    if (val == 1) { channel2 = new ChannelData(true, true, false, false, false, false, false); }
                    else if (val == 2) { channel2 = new ChannelData(true, false, true, false, false, false, false); }
                    else if (val == 3) { channel2 = new ChannelData(true, false, false, true, false, false, false); }
                    else if (val == 4) { channel2 = new ChannelData(true, false, false, false, true, false, false); }
                    else if (val == 5) { channel2 = new ChannelData(true, false, false, false, false, false, true); }

                    else if (val == 6) { channel2 = new ChannelData(true, false, true, false); }
                    else if (val == 7) { channel2 = new ChannelData(true, true, false, false); }
                    else if (val == 8) { channel2 = new ChannelData(true, false, false, false, false, true, false); }
                    else if (val == 9) { channel2 = new ChannelData(true, false, false, true); }
                    break;
                case 3:
                    if (val == 1) { channel3 = new ChannelData(true, true, false, false, false, false, false); }
                    else if (val == 2) { channel3 = new ChannelData(true, false, true, false, false, false, false); }
                    else if (val == 3) { channel3 = new ChannelData(true, false, false, true, false, false, false); }
                    else if (val == 4) { channel3 = new ChannelData(true, false, false, false, true, false, false); }
                    else if (val == 5) { channel3 = new ChannelData(true, false, false, false, false, false, true); }


                    else if (val == 6) { channel3 = new ChannelData(true, false, true, false); }
                    else if (val == 7) { channel3 = new ChannelData(true, true, false, false); }
                    else if (val == 8) { channel3 = new ChannelData(true, false, false, false, false, true, false); }
                    else if (val == 9) { channel3 = new ChannelData(true, false, false, true); }
                    break;
                case 4:
                    if (val == 1) { channel4 = new ChannelData(true, true, false, false, false, false, false); }
                    else if (val == 2) { channel4 = new ChannelData(true, false, true, false, false, false, false); }
                    else if (val == 3) { channel4 = new ChannelData(true, false, false, true, false, false, false); }
                    else if (val == 4) { channel4 = new ChannelData(true, false, false, false, true, false, false); }
                    else if (val == 5) { channel4 = new ChannelData(true, false, false, false, false, false, true); }

                    else if (val == 6) { channel4 = new ChannelData(true, false, true, false); }
                    else if (val == 7) { channel4 = new ChannelData(true, true, false, false); }
                    else if (val == 8) { channel4 = new ChannelData(true, false, false, false, false, true, false); }
                    else if (val == 9) { channel4 = new ChannelData(true, false, false, true); }
                    break;
                case 5:
                    if (val == 1) { channel5 = new ChannelData(true, true, false, false, false, false, false); }
                    else if (val == 2) { channel5 = new ChannelData(true, false, true, false, false, false, false); }
                    else if (val == 3) { channel5 = new ChannelData(true, false, false, true, false, false, false); }
                    else if (val == 4) { channel5 = new ChannelData(true, false, false, false, true, false, false); }
                    else if (val == 5) { channel5 = new ChannelData(true, false, false, false, false, false, true); }

                    else if (val == 6) { channel5 = new ChannelData(true, false, true, false); }
                    else if (val == 7) { channel5 = new ChannelData(true, true, false, false); }
                    else if (val == 8) { channel5 = new ChannelData(true, false, false, false, false, true, false); }
                    else if (val == 9) { channel5 = new ChannelData(true, false, false, true); }
                    break;
            }
        }

    }
}
