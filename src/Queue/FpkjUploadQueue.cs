/*
 * Queue of issued invoices waiting for upload, shared through Instance.
 */
namespace veltelix.Queue
{
    /// <summary>
    /// 待上传的开具发票
    /// </summary>
    public class FpkjUploadQueue : FpkjQueue
    {
        public static readonly FpkjUploadQueue Instance = new FpkjUploadQueue();
    }
}
