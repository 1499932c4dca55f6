/*
 * Tests login, logout and the click-word captcha over HTTP. A login caches the user in Redis under
 * "login_" plus the user id, and logout removes that key. Wrong passwords and unknown tenants give
 * the same message. The captcha test reads its answer off the returned SVG.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Backend.Tests;

[Collection("backend")]
public class AuthTests
{
    private readonly BackendFactory _factory;

    public AuthTests(BackendFactory factory) => _factory = factory;

    [Fact]
    public async Task Login_reads_the_user_and_logout_clears_its_cache()
    {
        var client = await _factory.LoginAsync();
        var user = await client.GetJsonAsync("api/Auth/GetLoginUser");
        Assert.Equal("superadmin", (string)user["account"]);
        var key = "login_" + (long)user["id"];
        Assert.True(RedisHelper.Exists(key));

        await client.PostJsonAsync("api/Auth/Logout", new { });

        Assert.False(RedisHelper.Exists(key));
    }

    [Fact]
    public async Task Login_refuses_a_wrong_password_an_unknown_tenant_and_an_empty_account()
    {
        var client = _factory.CreateClient();
        Assert.Equal("用户名或密码不正确", await client.PostErrorAsync("api/Auth/Login", new { account = "superadmin", password = "654321" }));
        // A valid password with an unknown tenant code gives the same message as a wrong password.
        Assert.Equal("用户名或密码不正确", await client.PostErrorAsync("api/Auth/Login", new { account = "superadmin", password = "123456", tenantCode = "nope" }));
        Assert.Contains("用户名不能为空", await client.PostErrorAsync("api/Auth/Login", new { account = "", password = "123456" }));
        Assert.NotNull(await client.PostJsonAsync("api/Auth/Login", new { account = "superadmin", password = "123456", tenantCode = "default" }));
        // PostJsonAsync sets no Authorization header, so this client is still anonymous and gets
        // 401.
        Assert.Equal(401, (int)(await client.GetAsync("api/Auth/GetLoginUser")).StatusCode);
    }

    [Fact]
    public async Task Captcha_accepts_the_shown_words_clicked_in_order_once()
    {
        var client = _factory.CreateClient();
        var (token, answer) = await NewCaptchaAsync(client);
        // Enumerable.Reverse yields a reversed copy. List.Reverse would reverse answer in place
        // and spoil the check on the next line.
        var reversed = Enumerable.Reverse(answer).ToList();
        Assert.False((bool)(await client.PostJsonAsync("api/Auth/VerificationCode", new { token, pointList = reversed }))["result"]);
        // Even the right answer fails here, because the reversed attempt already spent the token.
        Assert.False((bool)(await client.PostJsonAsync("api/Auth/VerificationCode", new { token, pointList = answer }))["result"]);

        (token, answer) = await NewCaptchaAsync(client);
        Assert.True((bool)(await client.PostJsonAsync("api/Auth/VerificationCode", new { token, pointList = answer }))["result"]);
    }

    /// <summary>A new captcha and the centres of its words to click, read off the SVG.</summary>
    private static async Task<(string, List<object>)> NewCaptchaAsync(HttpClient client)
    {
        var captcha = await client.GetJsonAsync("api/Auth/GetCaptcha");
        // imageBase64 is a data URL, and the part after the comma is the Base64 of the SVG text.
        var svg = Encoding.UTF8.GetString(Convert.FromBase64String(((string)captcha["imageBase64"]).Split(',')[1]));
        // Each single-character text element maps to its x and y. A character drawn twice would
        // make ToDictionary throw.
        var places = Regex.Matches(svg, "x=\"(\\d+)\" y=\"(\\d+)\"[^>]*>(.)</text>")
            .ToDictionary(m => m.Groups[3].Value, m => (object)new { x = int.Parse(m.Groups[1].Value), y = int.Parse(m.Groups[2].Value) });
        // The order of wordList is the order in which the words must be clicked.
        return ((string)captcha["token"], captcha["wordList"].Select(w => places[(string)w]).ToList());
    }
}
