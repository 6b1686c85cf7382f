/*
 * An empty internal class with only a parameterless constructor.
 */
namespace FragLib.Digest {
    internal class FastPTPCheckedDigest {

        public FastPTPCheckedDigest() {
        }
    }
}
