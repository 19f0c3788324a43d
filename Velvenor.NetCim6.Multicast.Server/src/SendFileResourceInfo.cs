namespace Velvenor.NetCim6.Multicast.Server
{
    /// <summary>
    ///  파일 전송 관련 자원 정보 클래스.
    /// </summary>
    public class SendFileResourceInfo
    {
        /// <summary>
        /// 상대 파일 경로
        /// </summary>
        public string RelativeFilePath { get; set; }
    }
}
