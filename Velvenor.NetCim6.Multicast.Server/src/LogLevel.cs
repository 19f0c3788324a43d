namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    /// 로그 레벨 종류.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// 알 수 없음
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 추적
        /// </summary>
        Trace = 1,

        /// <summary>
        /// 디버깅
        /// </summary>
        Debug = 2,

        /// <summary>
        /// 정보
        /// </summary>
        Info = 3,

        /// <summary>
        /// 경고
        /// </summary>
        Warning = 4,

        /// <summary>
        /// 에러
        /// </summary>
        Error = 5,

        /// <summary>
        /// 치명적 에러
        /// </summary>
        Fatal = 6,

        /// <summary>
        /// 없음
        /// </summary>
        Off = 7
    }
}
