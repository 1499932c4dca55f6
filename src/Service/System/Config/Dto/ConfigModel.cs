/*
 * Groups configuration shapes as nested classes. PrintConfig collects printers, print templates
 * and printer files, and MINIO_CONFIG holds the file server's bucket, endpoint, key pair and
 * public access address.
 */
using System;
using System.Collections.Generic;

namespace Norlavo.SYS.Application.Service.System.Config.Dto
{
    public class ConfigModel
    {
        public ConfigModel() { }

        /// <summary>
        /// 打印机配置
        /// </summary>
        public class PrintConfig
        {
            /// <summary>
            /// Printers and PrintTemplate_CONFIG start null unless they are assigned, while
            /// PrinterFile_CONFIG starts as an empty list.
            /// </summary>
            public List<Printer_CONFIG> Printers { get; set; }


            /// <summary>
            /// 创建的所有模板列表
            /// </summary>
            public List<PrintTemplate_CONFIG> PrintTemplate_CONFIG { get; set; }

            public List<PrinterFile_CONFIG> PrinterFile_CONFIG { get; set; } = new();
        }

        /// <summary>
        /// 打印机
        /// </summary>
        public class Printer_CONFIG
        {
            /// <summary>
            /// Printer, template and printer-file entries each carry an Id, a Code and a Name, and
            /// only templates add a file URL. Id defaults to 0 and the strings default to null.
            /// </summary>
            public Int64 Id { get; set; }


            public String Code { get; set; }

            public String Name { get; set; }
        }

        /// <summary>
        /// 打印模板
        /// </summary>
        public class PrintTemplate_CONFIG
        {

            public Int64 Id { get; set; }

            /// <summary>
            /// 打印模板编码
            /// </summary>
            public String Code { get; set; }

            /// <summary>
            /// 打印模板名称
            /// </summary>
            public String Name { get; set; }

            /// <summary>
            /// 打印模板文件
            /// </summary>
            public String SysFileUrl { get; set; }

        }

        /// <summary>
        /// 打印文件
        /// </summary>
        public class PrinterFile_CONFIG
        {

            /// <summary>
            /// ID
            /// </summary>
            public Int64 Id { get; set; }


            public String Code { get; set; }


            /// <summary>
            /// 打印文件名称
            /// </summary>
            public String Name { get; set; }

        }


        /// <summary>
        /// 文件服务器参数
        /// </summary>
        public class MINIO_CONFIG
        {
            /// <summary>
            /// 文件服务器名
            /// </summary>
            public String BucketName { get; set; }
            /// <summary>
            /// 文件服务器地址
            /// </summary>
            public String Endpoint { get; set; }
            /// <summary>
            /// AccessKey and SecretKey have no default, so both stay null until the configuration
            /// sets them.
            /// </summary>
            public String AccessKey { get; set; }
            public String SecretKey { get; set; }

            /// <summary>
            /// 公网访问地址
            /// </summary>
            public String FilePath { get; set; }
        }


    }
}
