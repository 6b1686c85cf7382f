using FragLib.TransferObjects;

namespace FragLib.Fragments.Settings
{
    /// <summary>
    /// Tells which ion series a loss reaches from the side it was found on: the N-terminal series
    /// (a, b, c) take LEFT losses, the C-terminal series (x, y, z) RIGHT ones, both take BOTH, and
    /// the precursor, which holds every residue, takes losses of every direction, CT included.
    /// </summary>
    public class IonTypeSide
    {
        private static readonly IonTypeSide instance = new IonTypeSide();

        public static IonTypeSide getInstance()
        {
            return instance;
        }

        public bool validForGivenDirection(IonTypes ionType, FragmentDirection direction)
        {
            switch (ionType)
            {
                case IonTypes.precursor:
                    return true;
                case IonTypes.a:
                case IonTypes.b:
                case IonTypes.c:
                    return direction == FragmentDirection.LEFT || direction == FragmentDirection.BOTH;
                case IonTypes.x:
                case IonTypes.y:
                case IonTypes.z:
                    return direction == FragmentDirection.RIGHT || direction == FragmentDirection.BOTH;
                default:
                    return false;
            }
        }
    }
}
