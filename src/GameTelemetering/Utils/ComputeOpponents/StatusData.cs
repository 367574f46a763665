/*
 * Wraps a game-specific raw telemetry object of type T on top of StatusDataBase, keeping it out of
 * JSON.
 */
using GameReaderCommon;
using GameTelemetering.Utils.ComputeOpponents;
using Newtonsoft.Json;
using System;

namespace GameTelemetering.Utils.ComputeOpponents
{
    [Serializable]
    public class StatusData<T> : StatusDataBase
    {
        /// <summary>
        /// Passes false for InitializeArrays.
        /// </summary>
        public StatusData(GameUnitSettings CurrentGameUnitSettings) : base(false, CurrentGameUnitSettings)
        {
        }

        public StatusData(bool InitializeArrays, GameUnitSettings CurrentGameUnitSettings) : base(InitializeArrays, CurrentGameUnitSettings)
        {
        }

        [JsonIgnore]
        public T Raw;

        [Obsolete("[Performance] Avoid accessing RawData property, use Raw field instead")]
        [JsonIgnore]
        public T RawData { get => Raw; set => Raw = value; }

        /// <summary>
        /// Exposes Raw as a plain object.
        /// </summary>
        public override object GetRawDataObject()
        {
            return Raw;
        }
    }
}
