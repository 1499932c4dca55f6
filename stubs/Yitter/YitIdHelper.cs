// Stand-in for Yitter.IdGenerator (not served by any registry): unique, rising long ids.
namespace Yitter.IdGenerator;

/// <summary>
/// Ids made of the milliseconds since 2020-01-01, a worker id (6 bits) and a sequence (6 bits),
/// so they stay below 2^53 and survive a JavaScript number.
/// A clock that goes back, or a full sequence, borrows the next millisecond, so ids keep rising.
/// </summary>
public static class YitIdHelper
{
    private static readonly DateTime Epoch = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly object Gate = new();
    private static long _lastMilliseconds;
    private static long _sequence;

    public static ushort WorkerId { get; set; } = 1;

    public static long NextId()
    {
        lock (Gate)
        {
            var now = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
            if (now > _lastMilliseconds)
            {
                _lastMilliseconds = now;
                _sequence = 0;
            }
            else if (++_sequence > 0x3F)
            {
                _lastMilliseconds++;
                _sequence = 0;
            }
            return (_lastMilliseconds << 12) | ((long)(WorkerId & 0x3F) << 6) | _sequence;
        }
    }
}
