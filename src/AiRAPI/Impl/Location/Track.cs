/*
 * Holds a track's descriptive values and its sector lists, setting each property through the
 * inherited SetProperty. The constructor builds SectorsInt and wraps it in the read-only Sectors
 * view, so internal code edits SectorsInt and outside readers see those edits through Sectors
 * without being able to change it. SelectedSectors is a separate, publicly writable collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using AiRAPI.Data.Location;
using GameTelemetering.GameLogic.irsdk.MVVM;

namespace AiRAPI.Impl.Location
{
    internal sealed class Track : BindableBase, ITrack, INotifyPropertyChanged
    {
        private string _name;
        private int _id;
        private float _length;
        private string _displayName;
        private string _displayShortName;
        private string _configName;
        private string _city;
        private string _country;
        /// <summary>
        /// Altitude, coordinates, pit speed limit and type are held as strings and are not parsed
        /// here, so they keep whatever text was assigned.
        /// </summary>
        private string _altitude;
        private string _latitude;
        private string _longitude;
        private float _northOffset;
        private int _turns;
        private string _pitSpeedLimit;
        private string _type;
        private bool _hasTrackCleanup;
        private bool _isDynamicTrack;

        /// <summary>
        /// Mutable backing list for Sectors; the read-only wrapper made in the constructor reflects
        /// its changes, so sectors are added here rather than through Sectors.
        /// </summary>
        internal ObservableCollection<ISector> SectorsInt;
        private ReadOnlyObservableCollection<ISector> _sectors;
        private ObservableCollection<ISector> _selectedSectors;

        public string Name { get => _name; internal set => SetProperty(ref _name, value); }
        public int Id { get => _id; internal set => SetProperty(ref _id, value); }
        public float Length { get => _length; internal set => SetProperty(ref _length, value); }
        public string DisplayName { get => _displayName; internal set => SetProperty(ref _displayName, value); }
        public string DisplayShortName { get => _displayShortName; internal set => SetProperty(ref _displayShortName, value); }
        public string ConfigName { get => _configName; internal set => SetProperty(ref _configName, value); }
        public string City { get => _city; internal set => SetProperty(ref _city, value); }
        public string Country { get => _country; internal set => SetProperty(ref _country, value); }
        public string Altitude { get => _altitude; internal set => SetProperty(ref _altitude, value); }
        public string Latitude { get => _latitude; internal set => SetProperty(ref _latitude, value); }
        public string Longitude { get => _longitude; internal set => SetProperty(ref _longitude, value); }
        public float NorthOffset { get => _northOffset; internal set => SetProperty(ref _northOffset, value); }
        public int Turns { get => _turns; internal set => SetProperty(ref _turns, value); }
        public string PitSpeedLimit { get => _pitSpeedLimit; internal set => SetProperty(ref _pitSpeedLimit, value); }
        public string Type { get => _type; internal set => SetProperty(ref _type, value); }
        public bool HasTrackCleanup { get => _hasTrackCleanup; internal set => SetProperty(ref _hasTrackCleanup, value); }
        public bool IsDynamicTrack { get => _isDynamicTrack; internal set => SetProperty(ref _isDynamicTrack, value); }
        /// <summary>
        /// Assigning a new collection here replaces the wrapper, after which Sectors no longer
        /// follows SectorsInt unless the new wrapper was built over it.
        /// </summary>
        public ReadOnlyObservableCollection<ISector> Sectors { get => _sectors; internal set => SetProperty(ref _sectors, value); }
        /// <summary>
        /// Starts empty and is independent of Sectors; nothing in this class keeps its members
        /// within Sectors.
        /// </summary>
        public ObservableCollection<ISector> SelectedSectors { get => _selectedSectors; internal set => SetProperty(ref _selectedSectors, value); }

        internal Track()
        {
            SectorsInt = new ObservableCollection<ISector>();
            // Must come after the line above, because the wrapper needs the SectorsInt instance it
            // will mirror.
            _sectors = new ReadOnlyObservableCollection<ISector>(SectorsInt);
            _selectedSectors = new ObservableCollection<ISector>();
        }
    }
}
