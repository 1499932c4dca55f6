using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

    /// <summary>
    /// 增加应用参数
    /// </summary>
    public class AddAppInput
    {
        /// <summary>
        /// 应用名称
        /// </summary>
        [Required(ErrorMessage = "应用名称不能为空")]
        public string Name { get; set; }

        /// <summary>
        /// 应用编码
        /// </summary>
        [Required(ErrorMessage = "应用编码不能为空")]
        public string Code { get; set; }


        /// <summary>
        /// Active has no Required attribute, so a request may omit it and leave it null; it is a
        /// plain string, separate from Status.
        /// </summary>
        public string Active { get; set; }

    /// <summary>
       /// 状态
       /// </summary>
        public CommonStatus Status { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
    }
