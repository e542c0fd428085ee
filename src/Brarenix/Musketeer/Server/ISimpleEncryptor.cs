namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// One-way encryption of a text (SimpleEncryptor).
    /// </summary>
    public interface ISimpleEncryptor
    {
        string Encrypt(string text);
    }
}
