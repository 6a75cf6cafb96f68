/*
 * Tracks a job's progress under a route key as a list of StageProgress entries, stored in one
 * ICacheStorage shared by all instances and registered on first use (SQL Server with the CacheDb
 * connection string by default). Start, UpdateStage and End do not write at once: each queues its
 * work through RunInOrder onto one static task chain, so writes from every instance run one after
 * another in the order they were asked for. m_lockobj also keeps the read-modify-write bodies
 * apart. Each instance holds the last loaded or written list in m_stages, and EndStatus reads that
 * list to tell whether the job has ended, which happens when End appends a #END#SUCCESS or
 * #END#ERROR stage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;

namespace ProgressIndicator
{
    public class ProgressIndicator
    {
        #region Register Cache Storage 

        /// <summary>
        /// Shared by all instances; set by Register or lazily by CheckCacheStorage.
        /// </summary>
        private static ICacheStorage m_cacheStorage;

        /// <summary>
        /// Replaces the storage for every instance and asks it to create its table; the tuple
        /// returned by Init is not checked here.
        /// </summary>
        public static void Register(ICacheStorage cacheStorage)
        {
            m_cacheStorage = cacheStorage;
            cacheStorage.Init();
        }

        public static void RegisterProgressIndicator()
        {
            Register(new MSSqlCacheStorage(CONNECTSTRING));
        }

        #endregion


        #region Fields and Properties
        /// <summary>
        /// The "CacheDb" connection string of ProgressIndicator.dll.config beside this assembly.
        /// </summary>
        public static readonly string CONNECTSTRING = ConfigurationManager.OpenExeConfiguration(typeof(ProgressIndicator).Assembly.Location)
            .ConnectionStrings.ConnectionStrings["CacheDb"]?.ConnectionString;
        /// <summary>
        /// Static, so the queued bodies of all instances exclude one another, not only those of one
        /// instance.
        /// </summary>
        private static readonly object m_lockobj = new object();
        /// <summary>
        /// The last queued background write; each new one runs after it, so writes run in the
        /// order they were asked for.
        /// </summary>
        private static Task m_lastTask = Task.CompletedTask;
        /// <summary>
        /// Guards the swap of m_lastTask so two concurrent callers cannot both chain onto the same
        /// task.
        /// </summary>
        private static readonly object m_taskLockobj = new object();
        /// <summary>
        /// Used as the cache key for this job's stage list.
        /// </summary>
        private readonly string m_routeKey;
        /// <summary>
        /// Passed to Add as the row lifetime; with MSSqlCacheStorage, zero or less keeps the row
        /// for 100 years.
        /// </summary>
        private readonly int m_durationMinute;
        private string m_stageName;

        public EndPointStatus EndStatus
        {
            get
            {
                // Reads only the in-memory m_stages, never storage; a null or empty list counts as
                // Running. Because writes run queued, the status can lag until they finish.
                // Example: a last stage named "#END#ERROR:timeout" gives ErrorEnd.
                EndPointStatus endStatus = EndPointStatus.Running;
                if (m_stages != null && m_stages.Any())
                {
                    var data = m_stages.Last();
                    if (data.StageName?.StartsWith("#END#SUCCESS") ?? false)
                        endStatus = EndPointStatus.SuccessEnd;
                    else if (data.StageName?.StartsWith("#END#ERROR") ?? false)
                        endStatus = EndPointStatus.ErrorEnd;
                }
                return endStatus;
            }
        }

        public bool IsEnd
        {
            get
            {
                return EndStatus != EndPointStatus.Running;
            }
        }

        public bool IsErrorEnd
        {
            get
            {
                return EndStatus == EndPointStatus.ErrorEnd;
            }
        }

        public bool IsSuccessEnd
        {
            get
            {
                return EndStatus == EndPointStatus.SuccessEnd;
            }
        }

        /// <summary>
        /// Running is 0, so a default value of this enum means not ended.
        /// </summary>
        public enum EndPointStatus : byte
        {
            Running = 0,
            SuccessEnd,
            ErrorEnd
        }
        #endregion

        #region Ctr
        public ProgressIndicator(string routeKey, int durationMinute, string stageName = null)
        {            
            m_routeKey = routeKey;

            m_durationMinute = durationMinute;
            // A null or empty stageName leaves m_stageName null.
            if (!string.IsNullOrEmpty(stageName))
            {
                m_stageName = stageName;
            }
        } 
        #endregion


        //初始化的进度
        private List<StageProgress> m_stages = null;

        /// <summary>
        /// Reads storage synchronously, not through the queue, and replaces m_stages; a missing key
        /// yields an empty list.
        /// </summary>
        public List<StageProgress> Get()
        {
            CheckCacheStorage();
            m_stages = m_cacheStorage.Get<List<StageProgress>>(m_routeKey);
            return m_stages;
        }

        /// <summary>
        /// Runs in the background after the writes asked for before it; errors are printed, as
        /// the caller does not wait for the reset and save.
        /// </summary>
        public void Start(string firstStageName)
        {
            CheckCacheStorage();
            RunInOrder(() =>
            {
                try
                {
                    lock (m_lockobj)
                    {
                        // The old entry is deleted first because Add throws when a live row
                        // already has the key.
                        if (m_cacheStorage.HasKey(m_routeKey))
                            m_cacheStorage.Delete(m_routeKey);

                        if (m_stages == null)
                            m_stages = new List<StageProgress>();
                        else
                            m_stages.Clear();                            

                        // The first stage starts with count 0 and empty text.
                        m_stages.Add(new StageProgress(firstStageName));
                        //3. 保存
                        m_cacheStorage.Add<List<StageProgress>>(m_routeKey, m_stages, m_durationMinute);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// Each action continues the previous task, so Start followed by UpdateStage lets the
        /// update see the list Start saved. ContinueWith runs the next action even if the previous
        /// task faulted.
        /// </summary>
        private static void RunInOrder(Action action)
        {
            lock (m_taskLockobj)
            {
                m_lastTask = m_lastTask.ContinueWith(t => action());
            }
        }


        public void CheckCacheStorage()
        {
            if (m_cacheStorage == null)
            {
                // Falls back to the SQL Server storage when nothing has been registered.
                RegisterProgressIndicator();
            }
        }

        /// <summary>
        /// With no stage name, the last stored stage is updated; the default of 100 marks it Ended
        /// through the CurrentCount setter, and UpdateStage(40) writes "40%" and 40.
        /// </summary>
        public void UpdateStage(int currentCount = 100)
        {
            string stageName = string.Empty;
            CheckCacheStorage();

            string currentCountStr = $"{currentCount}%";
            UpdateStage_str(stageName, currentCountStr, currentCount);
        }

        public void UpdateStage(string stageName, int currentCount)
        {
            m_stageName = stageName;
            CheckCacheStorage();
                        
            string currentCountStr = $"{currentCount}%";
            UpdateStage_str(stageName, currentCountStr, currentCount);
        }

        /// <summary>
        /// Passes no number, so the count becomes -1, which leaves the stage state unchanged; the
        /// text can be anything, such as "3/10".
        /// </summary>
        public void UpdateStage(string stageName, string currentCount)
        {
            m_stageName = stageName;
            CheckCacheStorage();
            UpdateStage_str(stageName, currentCount);
        }


        private void UpdateStage_str(string stageName, string currentCountStr, int currentCount = -1)
        {
            // Checked on the caller's thread against m_stages as it is now; once the job has ended
            // successfully, any update is forced to 100.
            if (EndStatus == EndPointStatus.SuccessEnd)
            {
                currentCountStr = "100%";
                currentCount = 100;
            }

            RunInOrder(() =>
            {
                try
                {
                    lock (m_lockobj)
                    {
                        // Reloads from storage so changes made by other instances to the same key
                        // are seen. If the key is missing, the list is empty, and with no stage
                        // name Last() throws InvalidOperationException, which is caught and
                        // printed below.
                        m_stages = Get();
                        //1. 获取当前节点
                        StageProgress CurrentStageData = null;
                        if (string.IsNullOrEmpty(stageName))
                        {
                            CurrentStageData = m_stages.Last();
                        }
                        else
                        {
                            // Matches the first stage with exactly this name.
                            CurrentStageData = m_stages.FirstOrDefault(f => f.StageName == stageName);
                        }

                        //2. 更新当前节点
                        if (CurrentStageData == null)
                        {
                            // An unknown name appends a new stage at the end of the list.
                            CurrentStageData = new StageProgress(stageName);
                            CurrentStageData.CurrentCountStr = currentCountStr;
                            CurrentStageData.CurrentCount = currentCount;
                            m_stages.Add(CurrentStageData);
                        }
                        else
                        {
                            CurrentStageData.CurrentCountStr = currentCountStr;
                            CurrentStageData.CurrentCount = currentCount;
                        }

                        //3. 保存
                        if (m_cacheStorage.HasKey(m_routeKey))
                            m_cacheStorage.Update<List<StageProgress>>(m_routeKey, m_stages);
                        else
                            m_cacheStorage.Add<List<StageProgress>>(m_routeKey, m_stages, m_durationMinute);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// A null or empty errorMsg records success. Unlike UpdateStage, this does not reload from
        /// storage: it appends to the in-memory m_stages, so an instance that never loaded or wrote
        /// saves a list holding only the end marker.
        /// </summary>
        public void End(string errorMsg)
        {
            CheckCacheStorage();
            RunInOrder(() =>
            {
                try
                {
                    lock (m_lockobj)
                    {
                        m_stages = m_stages ?? new List<StageProgress>();
                        // Example: errorMsg "disk full" adds a stage named "#END#ERROR:disk full"
                        // with total 0.
                        m_stages.Add(new StageProgress("#END#" + (string.IsNullOrEmpty(errorMsg) ? "SUCCESS" : "ERROR:" + errorMsg), 0));
                        //3. 保存
                        if (m_cacheStorage.HasKey(m_routeKey))
                            m_cacheStorage.Update<List<StageProgress>>(m_routeKey, m_stages);
                        else
                            m_cacheStorage.Add<List<StageProgress>>(m_routeKey, m_stages, m_durationMinute);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

    }
}
