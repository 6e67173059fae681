/*
 * Console entry point: runs InvoiceUpload until a line is entered, then stops it.
 */
using System;

namespace veltelix
{
    internal static class Program
    {
        /// <summary>
        /// 启动上传服务,用户输入一行后停止
        /// </summary>
        private static void Main()
        {
            InvoiceUpload upload = new InvoiceUpload();
            upload.StartUpdateInvoiceData();
            Console.WriteLine("veltelix running; press Enter to stop.");
            // This returns at once when standard input is already at its end.
            Console.ReadLine();
            upload.FinishUpdateInvoiceData();
        }
    }
}
