/*
 * Plain data holder pairing a numeric Id with a string Value.
 */
namespace Launcher
{
    public class ScreenData
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
