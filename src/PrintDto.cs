/*
 * Data holders: a print request (printer, template, user, untyped payload) and a file name paired
 * with JSON text.
 */
using System;

namespace Norlavo.SYS.Application
{
	public class PrintDto
	{
		/// <summary>
		/// 打印机ID
		/// </summary>
		public string PrinterCode { get; set; }
        /// <summary>
        /// 模板代码
        /// </summary>
        public string Template { get; set; }
		public string PrintUser { get; set; }
        /// <summary>
        /// Typed as Object, so any payload shape fits and nothing here checks it.
        /// </summary>
        public Object Data { get; set; }
	}

    public class PrintCreateFile
    {
        public string FileName { get; set; }
        public string Json { get; set; } 
    }
}
