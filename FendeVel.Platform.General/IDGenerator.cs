namespace FendeVel.Platform.General
{
    /// <summary>
    /// Hands out ids from Minimum up to, not including, Maximum, starting again at Minimum once the
    /// range is used up.
    /// </summary>
    public class IDGenerator
    {
        private static readonly IDGenerator s_internalGen = new IDGenerator(500, int.MaxValue);
        private readonly object mLock = new object();
        private int mNext;

        public IDGenerator(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            mNext = minimum;
        }

        /// <summary>
        /// Shared generator for ids that belong to no list.
        /// </summary>
        public static IDGenerator InternalGen
        {
            get { return s_internalGen; }
        }

        public int Minimum { get; private set; }

        public int Maximum { get; private set; }

        public int NextID
        {
            get
            {
                lock (mLock)
                {
                    int id = mNext++;
                    if (mNext >= Maximum)
                    {
                        mNext = Minimum;
                    }
                    return id;
                }
            }
        }
    }
}
