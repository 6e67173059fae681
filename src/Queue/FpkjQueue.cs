/*
 * Wraps a ConcurrentQueue of invoices so one thread can add while another removes, without locks;
 * each subclass exposes a single shared instance. ClearQueue drains every waiting invoice and
 * counts each one in Global.DoneUploadCount.
 */
using System.Collections.Concurrent;
using veltelix.Model;

namespace veltelix.Queue
{
    /// <summary>
    /// 采集线程与上传线程共用的发票队列
    /// </summary>
    public abstract class FpkjQueue
    {
        private readonly ConcurrentQueue<Fpkj> queue = new ConcurrentQueue<Fpkj>();

        public int Count()
        {
            // The count is a snapshot, and other threads may change the queue right after it is
            // read.
            return queue.Count;
        }

        public void EnQueue(Fpkj fpkj)
        {
            queue.Enqueue(fpkj);
        }

        /// <summary>
        /// 队列为空时返回null
        /// </summary>
        public Fpkj DeQueue()
        {
            Fpkj fpkj;
            return queue.TryDequeue(out fpkj) ? fpkj : null;
        }

        /// <summary>
        /// 上传失败时清空队列,丢弃的发票计入已处理数,以便下次采集能开始
        /// </summary>
        public void ClearQueue()
        {
            Fpkj fpkj;
            while (queue.TryDequeue(out fpkj))
            {
                Global.DoneUploadCount++;
            }
        }
    }
}
