// Stand-in for the AC/ACC shared-memory reader library: the reader both variants' AssettoCorsa classes are made of.
using System;

namespace AssettoCorsaSharedMemory
{
    /// <summary>Polls the three maps once the game has made them and raises an event whenever one changes.</summary>
    public abstract class SharedMemoryReader<TGraphics, TPhysicsArgs, TGraphicsArgs, TStaticArgs> where TGraphics : struct
    {
        private readonly MapPoller<Physics> physics;
        private readonly MapPoller<TGraphics> graphics;
        private readonly MapPoller<StaticInfo> staticInfo;

        protected SharedMemoryReader(Func<Physics, TPhysicsArgs> physicsArgs, Func<TGraphics, TGraphicsArgs> graphicsArgs, Func<StaticInfo, TStaticArgs> staticArgs)
        {
            physics = new MapPoller<Physics>("Local\\acpmf_physics", 10, p => PhysicsUpdated?.Invoke(this, physicsArgs(p)));
            graphics = new MapPoller<TGraphics>("Local\\acpmf_graphics", 100, g => GraphicsUpdated?.Invoke(this, graphicsArgs(g)));
            staticInfo = new MapPoller<StaticInfo>("Local\\acpmf_static", 500, s => StaticInfoUpdated?.Invoke(this, staticArgs(s)));
        }

        public event EventHandler<TPhysicsArgs> PhysicsUpdated;
        public event EventHandler<TGraphicsArgs> GraphicsUpdated;
        public event EventHandler<TStaticArgs> StaticInfoUpdated;

        public double PhysicsInterval
        {
            set => physics.Interval = value;
        }

        public void Start()
        {
            physics.Start();
            graphics.Start();
            staticInfo.Start();
        }

        public void Stop()
        {
            physics.Stop();
            graphics.Stop();
            staticInfo.Stop();
        }
    }
}
