/*
 * Stores one channel's setting as boolean flags in two groups, light and vibration, plus isNull,
 * which marks a slot that has never been configured. The light constructor and the vibration
 * constructor each set only their own group and leave every other flag false.
 */
namespace CyneMex.Models.ChannelData
{
    public class ChannelData
    {
        /// <summary>
        /// An isNull slot makes GetDetailsData return null for that channel.
        /// </summary>
        public ChannelData()
        {
            isNull = true;
        }
        /// <summary>
        /// Vibrator stays false here, which makes GetDetailsData read the light flags of this
        /// object.
        /// </summary>
        public ChannelData(bool Light, bool IsFastGreen, bool IsSlowRed, bool IsLightClose)
        {
            this.Light = Light;
            this.IsFastGreen = IsFastGreen;
            this.IsSlowRed = IsSlowRed;
            this.IsLightClose = IsLightClose;
            this.isNull = false;
        }
        /// <summary>
        /// Light stays false here. The last parameter is stored as IsClutchSemiLinkageVibration.
        /// </summary>
        public ChannelData(bool vibrator, bool isTc, bool isAbs, bool isDh, bool isBs, bool isVibratorClose, bool blIsLH)
        {
            Vibrator = vibrator;
            IsTc = isTc;
            IsAbs = isAbs;
            IsDh = isDh;
            IsBs = isBs;
            IsVibratorClose = isVibratorClose;
            this.isNull = false;
            this.IsClutchSemiLinkageVibration = blIsLH;
        }
        public bool isNull { get; set; }
        public bool Vibrator { get; set; }
        public bool Light { get; set; }
        public bool IsTc { get; set; }
        public bool IsAbs { get; set; }
        public bool IsDh { get; set; }
        public bool IsBs { get; set; }
        public bool IsVibratorClose { get; set; }
        public bool IsClutchSemiLinkageVibration { get; set; }
        public bool IsFastGreen { get; set; }
        public bool IsSlowRed { get; set; }
        public bool IsLightClose { get; set; }
    }
}
