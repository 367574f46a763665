/*
 * Exposes one shared Simulation instance through the ISimulation interface.
 */
using GameTelemetering.GameLogic.irsdk.Impl;

namespace GameTelemetering.GameLogic.irsdk {
    public static class ApiProvider {
        public static ISimulation Simulation => Sim;

        internal static Simulation Sim { get; } = new Simulation();
    }
}
