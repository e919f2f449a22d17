/*
 * The Mackie Control V-Pot LED ring modes, valued as in the protocol.
 */
namespace Midi
{
    public class MCUVPot
    {
        public enum eMode
        {
            SingleDot = 0,
            BoostCut = 1,
            Wrap = 2,
            Spread = 3
        }
    }
}
