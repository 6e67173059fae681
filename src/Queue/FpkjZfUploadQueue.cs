/*
 * Queue of voided invoices waiting for upload, shared through Instance.
 */
namespace veltelix.Queue
{
    /// <summary>
    /// 待上传的作废发票
    /// </summary>
    public class FpkjZfUploadQueue : FpkjQueue
    {
        public static readonly FpkjZfUploadQueue Instance = new FpkjZfUploadQueue();
    }
}
