/*
 * Holds the program's settings in one lazily created object. The first read of Instance loads each
 * key from app.config through AppConfiguration.GetConfValue, converting numbers with
 * Utils.StrToInt and supplying fallbacks. Each property setter that has a key stores the new value
 * in its field and then writes it back to the same file with UpdateConfValue, so the next load
 * starts from it. DBConnstr, the two counters and the start and end times live only in memory.
 */
using System;
using Common;

namespace CMPPHOST
{
    public class SysConf
    {


        /// <summary>
        /// The relative path passed to every settings read and write in this class.
        /// </summary>
        internal static readonly string AppFile = @".\app.config";
        
        internal readonly static string LogFilePath = @".\Syslog\";

        /// <summary>
        /// Created on the first Instance access and reused for the rest of the process.
        /// </summary>
        private static SysConf _instance = null;

        private string _spcode;  //程序配置中留下来给测试用的

        private string _spid;
        /// <summary>
        /// Program.Main reads this as the login id and as the source address for submits.
        /// </summary>
        public string SPID
        {
            get { return _spid; }
            set
            {
                // The field changes before the file write, so the in-memory value is already
                // updated even if UpdateConfValue throws; every persisting setter below follows
                // the same order.
                _spid = value;
                AppConfiguration.UpdateConfValue(AppFile, "SPID", _spid);
            }
        }

        private string _passwd;
        public string PASSWD
        {
            get { return _passwd; }
            set
            {
                _passwd = value;
                AppConfiguration.UpdateConfValue(AppFile, "PASSWD", _passwd);
            }
        }


        private string _serverip;
        public string ServerIP
        {
            get { return _serverip; }
            set
            {
                _serverip = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                                    "ServerIP", _serverip);
            }
        }

        private int _serverport;
        /// <summary>
        /// Kept as an int but written as text; the loader passes 0 as the StrToInt fallback for
        /// this key.
        /// </summary>
        public int ServerPort
        {
            get { return _serverport; }
            set
            {
                _serverport = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                         "ServerPort", _serverport.ToString());
            }
        }

        private string _dbSource;
        public string DBSource
        {
            get { return _dbSource; }
            set
            {
                _dbSource = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                        "DBSource", _dbSource.ToString());
            }
        }
        private string _initialCatalog;
        /// <summary>
        /// Internal, like MsgListBoxMaxRow, MTLimit and ProgramID, so only code in this assembly
        /// can read or change it.
        /// </summary>
        internal string InitialCatalog
        {
            get { return _initialCatalog; }
            set
            {
                _initialCatalog = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                "InitialCatalog", _initialCatalog.ToString());
            }
        }
        private string _dbConnstr;
        /// <summary>
        /// Unlike the other settings, this one is never read from or written to app.config and
        /// stays null until it is assigned.
        /// </summary>
        public string DBConnstr
        {
            get { return _dbConnstr; }
            set
            {
                _dbConnstr = value;              
            }
        }

        private string _dbUserID;
        public string DBUserID
        {
            get { return _dbUserID; }
            set
            {
                _dbUserID = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                      "DBUserID", _dbUserID.ToString());
            }
        }

        private string _dbPassWD;
        public string DBPassWD
        {
            get { return _dbPassWD; }
            set
            {
                _dbPassWD = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                     "DBPassWD", _dbPassWD.ToString());
            }
        }

        private int _msgListBoxMaxRow;
        internal int MsgListBoxMaxRow
        {
            get { return _msgListBoxMaxRow; }
            set
            {
                _msgListBoxMaxRow = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                    "MsgListBoxMaxRow", _msgListBoxMaxRow.ToString());
            }
        }



        private int _mtLimit;  //每次向无线端发送的短信条数
        internal int MTLimit
        {
            get { return _mtLimit; }
            set
            {
                _mtLimit = value;
                AppConfiguration.UpdateConfValue(AppFile,
                                  "MTLimit", _mtLimit.ToString());
            }
        }



        private int _currentMsgLevel;  //消息级别
        public int CurrentMsgLevel
        {
            get { return _currentMsgLevel; }
            set 
            {
                _currentMsgLevel = value;
                AppConfiguration.UpdateConfValue(AppFile, "CurrentMsgLevel", _currentMsgLevel.ToString());
            }
        }


        private int _slidingWindowSize;//滑动窗口
        public int SlidingWindowSize
        {
            get { return _slidingWindowSize; }
            set
            {
                _slidingWindowSize = value;
                AppConfiguration.UpdateConfValue(AppFile, "SlidingWindowSize", _slidingWindowSize.ToString());
            }
        }
        private int _reSubmitInterval;//重发间隔时间
        public int ReSubmitInterval
        {
            get { return _reSubmitInterval; }
            set
            {
                _reSubmitInterval = value;
                AppConfiguration.UpdateConfValue(AppFile, "ReSubmitInterval", _reSubmitInterval.ToString());
            }
        }

        private int _activeTestInterval;//心跳间隔时间
        public int ActiveTestInterval
        {
            get { return _activeTestInterval; }
            set
            {
                _activeTestInterval = value;
                AppConfiguration.UpdateConfValue(AppFile, "ActiveTestInterval", _activeTestInterval.ToString());
            }
        }
        private bool _autoConnection;//自动连接
        /// <summary>
        /// Written with bool.ToString(), giving True or False, which the loader's uppercase
        /// comparison reads back correctly.
        /// </summary>
        public bool AutoConnection
        {
            get { return _autoConnection; }
            set
            {
                _autoConnection = value;
                AppConfiguration.UpdateConfValue(AppFile, "AutoConnection", _autoConnection.ToString());
            }
        }

        private string _programId;
        internal string ProgramID
        {
            get { return _programId; }
            set
            {
                _programId = value;
                AppConfiguration.UpdateConfValue(AppFile, "ProgramID", _programId);
            }
        }


        public string SpCode
        {
            get { return _spcode; }
            set
            {
                _spcode = value;
                AppConfiguration.UpdateConfValue(AppFile, "SPCODE", _spcode);
            }
        }

        /// <summary>
        /// Plain in-memory counters that are never persisted; nothing in this class changes them.
        /// </summary>
        public int SMSCount = 0;

        public int SubmitSmsCount = 0;

        /// <summary>
        /// Because of the null check the file is read only once, on first access; later edits to
        /// app.config are not picked up by this object.
        /// </summary>
        public static SysConf Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SysConf();
                    // Assigns the private fields directly, not through the setters, so loading
                    // never writes anything back to the file.
                    _instance._spcode = AppConfiguration.GetConfValue(AppFile, "SPCODE");
                    _instance._spid = AppConfiguration.GetConfValue(AppFile, "SPID");
                    _instance._passwd = AppConfiguration.GetConfValue(AppFile, "PASSWD");

                    _instance._serverip = AppConfiguration.GetConfValue(AppFile, "ServerIP");
                    // Each numeric key passes a second value to Utils.StrToInt as its fallback: 0
                    // for the port, 100 for the list rows, 10 for MTLimit, 2 for the message
                    // level, 10 for the window and 30 for both intervals.
                    _instance._serverport = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "ServerPort"), 0);

                    _instance._dbSource = AppConfiguration.GetConfValue(AppFile, "DBSource");
                    _instance._initialCatalog = AppConfiguration.GetConfValue(AppFile, "InitialCatalog");
                    _instance._dbUserID = AppConfiguration.GetConfValue(AppFile, "DBUserID");
                    _instance._dbPassWD = AppConfiguration.GetConfValue(AppFile, "DBPassWD");

                    _instance._msgListBoxMaxRow = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "MsgListBoxMaxRow"), 100);
                    _instance._mtLimit = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "MTLimit"), 10);
                    _instance._currentMsgLevel = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "CurrentMsgLevel"), 2);

                    _instance._slidingWindowSize = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "SlidingWindowSize"), 10);
                    _instance._reSubmitInterval = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "ReSubmitInterval"), 30);
                    _instance._activeTestInterval = Utils.StrToInt(AppConfiguration.GetConfValue(AppFile, "ActiveTestInterval"), 30);
                    // Starts as true, and only a stored value equal to FALSE in any letter case
                    // turns it off; e.g. false or False give false, while no or an empty value
                    // give true.
                    _instance._autoConnection = true;
                    if (AppConfiguration.GetConfValue(AppFile, "AutoConnection").ToUpper() == "FALSE")
                    {
                        _instance._autoConnection = false;
                    }

                    _instance._programId = AppConfiguration.GetConfValue(AppFile, "ProgramID");
                    // An empty ProgramID in the file is replaced with 1.
                    if (_instance._programId.Length <= 0)
                    {
                        _instance._programId = "1";
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// In-memory markers that start at DateTime.MinValue; nothing in this class sets them.
        /// </summary>
        public DateTime startTime = DateTime.MinValue;
        public DateTime endTime = DateTime.MinValue;


    }


}
