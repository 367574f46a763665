/*
 * Holds a weather report as a set of string properties, each set by internal code through the
 * inherited SetProperty and read publicly through IWeather.
 */
using System.ComponentModel;

using AiRAPI.Data.Location;
using GameTelemetering.GameLogic.irsdk.MVVM;

namespace AiRAPI.Impl.Location
{
    internal sealed class Weather : BindableBase, IWeather, INotifyPropertyChanged
    {
        /// <summary>
        /// All fields start null and stay so until assigned; values like temperatures, pressure and
        /// wind keep the text they were given, with no parsing or units applied here.
        /// </summary>
        private string _weatherType;
        private string _skies;
        private string _trackTemp;
        private string _airTemp;
        private string _airPressure;
        private string _windSpeed;
        private string _windDirection;
        private string _relativeHumidity;
        private string _fogLevel;

        public string WeatherType { get => _weatherType; internal set => SetProperty(ref _weatherType, value); }
        public string Skies { get => _skies; internal set => SetProperty(ref _skies, value); }
        public string TrackTemp { get => _trackTemp; internal set => SetProperty(ref _trackTemp, value); }
        public string AirTemp { get => _airTemp; internal set => SetProperty(ref _airTemp, value); }
        public string AirPressure { get => _airPressure; internal set => SetProperty(ref _airPressure, value); }
        public string WindSpeed { get => _windSpeed; internal set => SetProperty(ref _windSpeed, value); }
        public string WindDirection { get => _windDirection; internal set => SetProperty(ref _windDirection, value); }
        public string RelativeHumidity { get => _relativeHumidity; internal set => SetProperty(ref _relativeHumidity, value); }
        public string FogLevel { get => _fogLevel; internal set => SetProperty(ref _fogLevel, value); }
    }
}
