/*
 * Represents one recorded session moment as a bindable object: its replay position, description,
 * entity, camera group, session type, event kind and lap. Each property writes through
 * SetProperty, and events sort by their local creation time.
 */
using System;
using AiRAPI.Data.Camera;
using AiRAPI.Data.Entity;
using AiRAPI.Data.Enums;
using AiRAPI.Data.Session;
using GameTelemetering.GameLogic.irsdk.MVVM;

namespace GameTelemetering.GameLogic.irsdk.Impl.Session
{
  internal class SessionEvent : BindableBase, ISessionEvent
  {
    private DateTime _timestamp;
    private long _replayPos;
    private string _description;
    private IEntity _entity;
    private ICameraGroup _cameraGroup;
    private SessionType _sessionType;
    private SessionEventType _eventType;
    private int _lapNumber;

    public DateTime Timestamp
    {
      get { return _timestamp; }
      internal set { SetProperty(ref _timestamp, value); }
    }
    public long ReplayPos
    {
      get { return _replayPos; }
      internal set { SetProperty(ref _replayPos, value); }
    }
    public string Description
    {
      get { return _description; }
      internal set { SetProperty(ref _description, value); }
    }
    public IEntity Entity
    {
      get { return _entity; }
      internal set { SetProperty(ref _entity, value); }
    }
    public ICameraGroup CameraGroup
    {
      get { return _cameraGroup; }
      // This setter is public, unlike the others, so code outside the assembly can reassign the
      // camera group after construction.
      set { SetProperty(ref _cameraGroup, value); }
    }
    public SessionType SessionType
    {
      get { return _sessionType; }
      internal set { SetProperty(ref _sessionType, value); }
    }
    public SessionEventType EventType
    {
      get { return _eventType; }
      internal set { SetProperty(ref _eventType, value); }
    }
    public int LapNumber
    {
      get { return _lapNumber; }
      internal set { SetProperty(ref _lapNumber, value); }
    }

    /// <summary>
    /// Rewind is not a constructor argument; every event starts at 0 and only internal code can
    /// change it.
    /// </summary>
    private int _rewind;
    public int Rewind
    {
      get { return _rewind; }
      internal set { SetProperty(ref _rewind, value); }
    }

    internal SessionEvent(long replayPos, string description, IEntity entity, ICameraGroup cameraGroup, SessionType sessionType, SessionEventType eventType, int lapNumber)
    {
      // Timestamp uses the local wall clock at creation, not the replay position, so CompareTo
      // orders events by creation time.
      _timestamp = DateTime.Now;
      // Fields are assigned directly, bypassing SetProperty while the object is built.
      _replayPos = replayPos; 
      _description = description; 
      _entity = entity; 
      _cameraGroup = cameraGroup; 
      _sessionType = sessionType; 
      _eventType = eventType;
      _lapNumber = lapNumber;
      _rewind = 0;
    }
    public int CompareTo(ISessionEvent other)
    {
      // An event created earlier returns a negative value and equal timestamps return 0; a null
      // other throws NullReferenceException.
      return _timestamp.CompareTo(other.Timestamp);
    }
  }
}
