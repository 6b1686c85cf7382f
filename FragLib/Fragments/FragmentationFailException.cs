/*
 * Defines an exception that carries a message and can wrap the underlying cause.
 */
using System;

namespace FragLib.Fragments {
    public class FragmentationFailException : Exception {
        public FragmentationFailException(string p) : base(p) { }
        public FragmentationFailException(string p, Exception e) : base(p, e) { }
    }
}
