// Stand-in for the obfuscator's runtime helper NoOpSupport.NoOpTracer: the obfuscated HLX
// request constructors call Touch(), which does nothing.
namespace NoOpSupport
{
    public static class NoOpTracer
    {
        public static void Touch()
        {
        }
    }
}
