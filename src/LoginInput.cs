using System.ComponentModel.DataAnnotations;
namespace Norlavo.SYS.Application
{
	///登录
	public class LoginInput
	{
		/// <summary>
		/// 租户编码
		/// </summary>
		public string TenantCode { get; set; }
		/// <summary>
		/// 账户
		/// </summary>
		[Required(ErrorMessage = "用户名不能为空"), MinLength(2, ErrorMessage = "用户名不能少于2位字符")]
		public string Account { get; set; }
		//密码
		[Required(ErrorMessage = "密码不能为空")]
		public string Password { get; set; }
		//单点登录Sso
		public string SsoKey { get; set; }
	}

	///登录参数
	public class LoginInputBase
	{
		/// <summary>
		/// 租户编码
		/// </summary>
		public string TenantCode { get; set; }
	}


	///微信登录
	public class WxLoginInput
	{
		//code
		[Required(ErrorMessage = "Code不能为空"), MinLength(5, ErrorMessage = "Code不能少于5位字符")]
		public string Code { get; set; }
		//小程序或者公众号的AppId
		public string AppId { get; set; }
		//小程序或者公众号的AppSecret
		public string Secret { get; set; }
	}

	///BOSS登录参数
	public class BossLoginInput
	{
		/// <summary>
		/// 租户Id
		/// </summary>
		public long? TenantId { get; set; }
	}
}
