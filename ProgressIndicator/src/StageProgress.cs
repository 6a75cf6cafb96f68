/*
 * Holds one stage's progress as a numeric count, a display text and a state, and ProgressIndicator
 * saves these entries in JSON lists. Setting CurrentCount also derives the state, and the name is
 * fixed by the constructor.
 */
namespace ProgressIndicator
{
    public class StageProgress
    {
        #region Fields and Properties
        private int m_currentCount = 0;
        /// <summary>
        /// Kept from the constructor; no property exposes it.
        /// </summary>
        private int m_total = 0;

        private StageStateEnum m_stageState = StageStateEnum.Not_Start;
        private string m_currentCountStr = string.Empty;

        /// <summary>
        /// Example: 40 sets InProgress and 100 sets Ended, while 0 or -1 keep whatever state was
        /// set before.
        /// </summary>
        public int CurrentCount
        {
            get
            {
                return m_currentCount;
            }
            set
            {
                m_currentCount = value;

                if (m_currentCount >= 100)
                {
                    m_stageState = StageStateEnum.Ended;
                }
                else if (m_currentCount > 0)
                {
                    m_stageState = StageStateEnum.InProgress;
                }
            }
        }

        /// <summary>
        /// Exposed as an int; the setter casts any value to StageStateEnum without checking it.
        /// </summary>
        public int StageState
        {
            get { return (int)m_stageState; }
            set
            {
                m_stageState = (StageStateEnum)value;
            }
        }


        public string CurrentCountStr
        {
            get
            {
                return m_currentCountStr;
            }
            set
            {
                m_currentCountStr = value;
            }
        }

        private readonly string m_stageName = string.Empty;

        public string StageName
        {
            get { return m_stageName; }
        }
        #endregion

        #region Init Instance
        /// <summary>
        /// The total defaults to 100; a new stage starts at count 0, empty text and Not_Start.
        /// </summary>
        public StageProgress(string stageName, int total = 100)
        {
            m_currentCount = 0;
            m_currentCountStr = string.Empty;

            m_stageState = StageStateEnum.Not_Start;

            m_stageName = stageName;

            m_total = total;
        }

        #endregion
    }

    /// <summary>
    /// 阶段状态
    /// </summary>
    public enum StageStateEnum
    {
        /// <summary>
        /// 未开始
        /// </summary>
        Not_Start = 0,
        /// <summary>
        /// 开始中
        /// </summary>
        InStarting = 1,
        /// <summary>
        /// 进行中
        /// </summary>
        InProgress = 2,
        /// <summary>
        /// 结束中
        /// </summary>
        InEnding = 3,
        /// <summary>
        /// 已结束
        /// </summary>
        Ended = 4,
    }

}
