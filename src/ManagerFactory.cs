/*
 * Hands out IFCatManager objects backed by MostFCatDatabaseNET, either as one lazily created
 * shared instance or as a new one for each module name.
 */
namespace Vector.MOST
{
    public sealed class ManagerFactory
    {
        static ManagerFactory()
        {
        }
        /// <summary>
        /// Creates the shared manager on the first call, and every later call returns that same
        /// object.
        /// </summary>
        public static IFCatManager GetInstance()
        {
            if (ManagerFactory._instance == null)
            {
                ManagerFactory._instance = new MostFCatDatabaseNET();
            }
            return ManagerFactory._instance;
        }

        /// <summary>
        /// Each call builds a separate manager that is not shared.
        /// </summary>
        public static IFCatManager CreateInstance(string moduleName)
        {
            return new MostFCatDatabaseNET(moduleName);
        }

        static IFCatManager _instance;
    }
}
