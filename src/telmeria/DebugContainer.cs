/*
 * Holds one shared debug_output instance that the logging calls go through.
 */
namespace telmeria
{
    class DebugContainer
    {
        public static debug_output debug = new debug_output();
    }
}
