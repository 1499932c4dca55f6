/*
 * Makes and checks click-word captchas kept in an in-memory cache. Creation scatters each
 * character of a code over an SVG image and picks a random subset, in random order, as the answer.
 * It stores those positions under a random 32-character token for five minutes. Checking looks up
 * the token, removes the entry whatever the outcome, and passes only when the click count matches
 * and each click lies within Tolerance pixels on both axes of the answer point at the same
 * position. AuthService calls RandomCode and CreateCaptchaImage to issue a captcha and CheckCode
 * to verify it.
 */
using System.Security.Cryptography;
using System.Text;
using Furion.DependencyInjection;
using Microsoft.Extensions.Caching.Memory;

namespace Norlavo.SYS.Application;

/// <summary>
/// 点选文字验证码：文字画在随机位置（SVG 图片），要点击的文字及其位置按 Token 存在缓存中 5 分钟，
/// 校验一次即失效；点击点与文字中心的距离在 Tolerance 像素内算对
/// </summary>
public class ClickWordCaptcha : IClickWordCaptcha, ITransient
{
    /// <summary>
    /// RandomCode shuffles this string and takes a prefix, so asking for more characters than it
    /// holds returns all of them.
    /// </summary>
    private const string Words = "的一是在不了有和人这中大为上个国我以要他时来用们生到作地于出就分对成会可主发年动同工也能下过子说产种面而方后多定行学法所民得经十三之进着等部度家电力里如水化高自二理起小物现实加量都两体制机当使点从业本";
    private const int FontSize = 24;
    /// <summary>
    /// Applied per axis: a click at (110, 60) against an answer at (100, 70) passes, since both
    /// differences are 10 ≤ 16, so the accepted area is a square.
    /// </summary>
    private const int Tolerance = 16;
    private readonly IMemoryCache _cache;

    public ClickWordCaptcha(IMemoryCache cache)
    {
        _cache = cache;
    }

    /// <summary>
    /// 校验点击的坐标：顺序与个数都要对
    /// </summary>
    public Task<ClickWordCaptchaResult> CheckCode(ClickWordCaptchaInput input)
    {
        var key = "captcha_" + input.Token;
        // A token that was never issued, has passed its 5 minutes or was already checked gets the
        // same expired message.
        if (!_cache.TryGetValue(key, out List<ClickWordPoint> answer))
            return Task.FromResult(new ClickWordCaptchaResult { Result = false, Message = "验证码已失效，请重新获取" });
        // Removed before comparing, so each token can be checked only once, whether it passes or
        // fails.
        _cache.Remove(key);
        var points = input.PointList ?? new List<ClickWordPoint>();
        // Zip pairs the i-th click with the i-th answer, so the right points in a different order
        // fail; a null PointList counts as zero clicks.
        var ok = points.Count == answer.Count
                 && points.Zip(answer).All(p => Math.Abs(p.First.X - p.Second.X) <= Tolerance && Math.Abs(p.First.Y - p.Second.Y) <= Tolerance);
        return Task.FromResult(new ClickWordCaptchaResult { Result = ok, Message = ok ? "验证成功" : "验证失败", Token = input.Token });
    }

    /// <summary>
    /// 获取验证码：code 的每个字画在随机位置，随机取 point 个字作为要依次点击的文字
    /// </summary>
    public Task<ClickWordCaptchaResult> CreateCaptchaImage(string code, int width, int height, int point = 3)
    {
        var places = new List<ClickWordPoint>();
        foreach (var _ in code)
        {
            ClickWordPoint place;
            var tries = 0;
            // Retries up to 50 times to find a spot at least 36 px (1.5 × FontSize) from every
            // earlier one on some axis; after 50 tries the last spot is kept even if it overlaps.
            do
            {
                // GetInt32's upper bound is exclusive, so with width 310 X falls in 24..285 and a
                // centred character stays inside the image; a width or height of 48 or less gives
                // an empty range and throws.
                place = new ClickWordPoint { X = RandomNumberGenerator.GetInt32(FontSize, width - FontSize), Y = RandomNumberGenerator.GetInt32(FontSize, height - FontSize) };
            } while (++tries < 50 && places.Any(p => Math.Abs(p.X - place.X) < FontSize * 1.5 && Math.Abs(p.Y - place.Y) < FontSize * 1.5));
            places.Add(place);
        }

        var svg = new StringBuilder($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\"><rect width=\"100%\" height=\"100%\" fill=\"#eef2f7\"/>");
        for (var i = 0; i < code.Length; i++)
        {
            // Random colour from 0x202020 up to 0x90908F, written as six lowercase hex digits.
            var color = $"#{RandomNumberGenerator.GetInt32(0x202020, 0x909090):x6}";
            // Whole degrees from -30 to 30, turned about the character's own centre, which is the
            // stored answer point.
            var angle = RandomNumberGenerator.GetInt32(-30, 31);
            svg.Append($"<text x=\"{places[i].X}\" y=\"{places[i].Y}\" font-size=\"{FontSize}\" fill=\"{color}\" text-anchor=\"middle\" dominant-baseline=\"central\" transform=\"rotate({angle} {places[i].X} {places[i].Y})\">{code[i]}</text>");
        }
        svg.Append("</svg>");

        // Shuffles indexes by random keys and keeps min(point, code.Length) of them, so the
        // default 3 with a 6-character code asks for three distinct positions in shuffled order.
        var chosen = Enumerable.Range(0, code.Length).OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue)).Take(Math.Min(point, code.Length)).ToList();
        var token = GenerateRandom(32);
        // Only the chosen positions are stored, in WordList order, which is the order CheckCode
        // expects the clicks in.
        _cache.Set("captcha_" + token, chosen.Select(i => places[i]).ToList(), TimeSpan.FromMinutes(5));
        return Task.FromResult(new ClickWordCaptchaResult
        {
            Token = token,
            ImageBase64 = "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg.ToString())),
            WordList = chosen.Select(i => code[i].ToString()).ToList(),
        });
    }

    /// <summary>
    /// 小尺寸的验证码图片
    /// </summary>
    public Task<ClickWordCaptchaResult> CreateCaptchaImage_Min(string code) => CreateCaptchaImage(code, 200, 100);

    /// <summary>
    /// 随机取 number 个不重复的汉字
    /// </summary>
    public string RandomCode(int number)
        => new string(Words.OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue)).Take(number).ToArray());

    /// <summary>
    /// 随机字母数字串
    /// </summary>
    public string GenerateRandom(int length)
        => RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length);
}
