/*
 * Base for updater modules, each keeping the DataUpdater it was built with.
 */
namespace AiRAPI.Impl.Updater
{
    internal abstract class UpdaterModule
    {
        protected DataUpdater Updater;

        internal UpdaterModule(DataUpdater updater)
        {
            Updater = updater;
        }
    }
}
