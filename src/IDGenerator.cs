namespace NetworkConfigurator
{
    /// <summary>
    /// Class IDGenerator, supports assigning ID to toolbox and link controls.
    /// </summary>
    public static class IDGenerator
    {
        // Assuming there are no more than 1.000.000 equipment and link controls

        private static readonly int NumberOfIDs = 1000000;

        /// <summary>
        /// One flag per ID; true means the ID is taken. State lives for the whole process and is
        /// shared by all callers.
        /// </summary>
        private static bool[] IDs = new bool[NumberOfIDs];

        /// <summary>
        /// Returns next ID.
        /// </summary>
        /// <returns>Next ID.</returns>
        public static int NextID()
        {
            // Linear scan, so the lowest free ID is always reused first.
            for (int id = 0; id < NumberOfIDs; ++id)
            {
                if (IDs[id] == false)
                {
                    IDs[id] = true;
                    return id;
                }
            }

            // Returned only when all 1000000 IDs are taken; callers get no exception.
            return -1;
        }

        /// <summary>
        /// Frees ID corresponding to i parameter.
        /// </summary>
        /// <param name="i">ID to be freed.</param>
        public static void FreeID(int i)
        {
            // Throws IndexOutOfRangeException for a negative i, including the -1 that NextID can
            // return.
            IDs[i] = false;
        }

        /// <summary>
        /// Marks ID corresponding to i parameter as taken.
        /// </summary>
        /// <param name="i">ID to be taken.</param>
        public static void TakeID(int i)
        {
            IDs[i] = true;
        }

        /// <summary>
        /// Frees all IDs.
        /// </summary>
        public static void FreeAll()
        {
            for (int id = 0; id < NumberOfIDs; ++id)
            {
                IDs[id] = false;
            }
        }

    }
}
