using System;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        public void Dispose()
        {
        }
    }
}
