/*
 * Stores the program's settings as strings in static fields and exposes them through instance
 * properties, so every Settings object reads and writes one shared set of values. A value assigned
 * through one instance is visible through every other and stays until it is overwritten. Each
 * value reads null until it is first set, and no property parses, checks or converts its string.
 */
namespace ALCSTKIT
{
    public class Settings
    {
        #region - Properties & Declarations -

        /// <summary>
        /// These backing fields are static while the properties are not, and that is what gives all
        /// instances one shared state. Turning them into instance fields would give each object its
        /// own copy and break any code that sets a value on one Settings object and reads it from
        /// another.
        /// </summary>
        static string _comnm;
        static string _tepra_width;
        static string _msg_rslt_005;
        static string _office_cd;
        static string _cnct_inet;
        static string _http_addr;
        static string _ftp_addr;
        static string _ftp_id;
        static string _ftp_pw;
        static string _ftp_dat_fn;
        static string _ftp_log_fn;
        static string _enable_ftp_log;
        static string _bg_cal_duration;
        static string _log;
        static string _alcsnsthrshloose;
        static string _alcsnsrstinterval;
        static string _alcsnswarmupcnt;
        static string _InvalidJudge;

        public string ComNm
        {
            get { return _comnm; }
            set { _comnm = value; }
        }

        public string TepraW
        {
            get { return _tepra_width; }
            set { _tepra_width = value; }
        }
        public string MsgRslt005
        {
            get { return _msg_rslt_005; }
            set { _msg_rslt_005 = value; }
        }
        public string OfficeCd
        {
            get { return _office_cd; }
            set { _office_cd = value; }
        }
        public string CnctInet
        {
            get { return _cnct_inet; }
            set { _cnct_inet = value; }
        }
        public string HttpAddr
        {
            get { return _http_addr; }
            set { _http_addr = value; }
        }
        public string FtpAddr
        {
            get { return _ftp_addr; }
            set { _ftp_addr = value; }
        }
        public string FtpId
        {
            get { return _ftp_id; }
            set { _ftp_id = value; }
        }
        public string FtpPw
        {
            get { return _ftp_pw; }
            set { _ftp_pw = value; }
        }
        public string FtpDatFn
        {
            get { return _ftp_dat_fn; }
            set { _ftp_dat_fn = value; }
        }
        public string EnableFtpLog
        {
            get { return _enable_ftp_log; }
            set { _enable_ftp_log = value; }
        }
        public string FtpLogFn
        {
            get { return _ftp_log_fn; }
            set { _ftp_log_fn = value; }
        }
        public string BgCalDuration
        {
            get { return _bg_cal_duration; }
            set { _bg_cal_duration = value; }
        }
        public string Log
        {
            get { return _log; }
            set { _log = value; }
        }
        #region アルコールセンサー閾値関連
        /// <summary>
        /// Like the rest, these getters return the raw text unchanged, so callers that need a
        /// number must convert it themselves and handle null or malformed input.
        /// </summary>
        public string AlcSnsThrshLoose
        {
            get { return _alcsnsthrshloose; }
            set { _alcsnsthrshloose = value; }
        }
        public string AlcSnsRstInterval
        {
            get { return _alcsnsrstinterval; }
            set { _alcsnsrstinterval = value; }
        }
        public string AlcSnsWarmupCnt
        {
            get { return _alcsnswarmupcnt; }
            set { _alcsnswarmupcnt = value; }
        }
        /// <summary>
        /// The property name differs from its backing field, so a search by the property name will
        /// not find the field.
        /// </summary>
        public string InvalidJudgment
        {
            get { return _InvalidJudge; }
            set { _InvalidJudge = value; }
        }
        /// <summary>
        /// The constructor assigns nothing, so a new instance does not reset the shared values and
        /// shows whatever was last set through any instance.
        /// </summary>
        public Settings()
        {
        }
        #endregion
        #endregion
    }
}
