namespace FrontDisplay
{
    /// <summary>
    /// Adds only Start and Stop. Code holding an IBackground must check for this type to call them.
    /// </summary>
    public interface IAnimatedBackground : IBackground
    {
        void Start();

        void Stop();
    }
}
