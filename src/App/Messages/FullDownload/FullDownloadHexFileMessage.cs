/*
 * A linked 825 message for a full hex-file download. It holds a delay, a static flag and the hex
 * data as an int array. Only the class itself can replace the array.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace App.Messages.FullDownload
{
    internal sealed class FullDownloadHexFileMessage : Brarenix.Musketeer.Server.Messages.Protocol825.LinkedMessage, IFullDownloadHEXfileAC825Extensions, IMessage
    {
        private readonly int delay;
        private bool hasStatic;
        private int[] hexFile;
        internal int GetDelay() => delay;
        internal int[] GetHexData() => hexFile;
        private void SetHexData(int[] value) => hexFile = value;
    }
}
