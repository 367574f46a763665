/*
 * Base for parsers that read a YAML mapping root into a Simulation.
 */
using YamlDotNet.RepresentationModel;
using GameTelemetering.GameLogic.irsdk.Impl;

namespace AiRAPI.Impl.Updater
{
    internal abstract class Parser
    {
        internal abstract void Parse(YamlMappingNode root, Simulation sim);
    }
}
