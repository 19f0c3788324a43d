/*
 * Produces sequential IDs as uppercase hex strings padded to six digits, with increments and
 * resets serialized by one lock.
 */
namespace Velvenor.NetCim6.Core
{
    internal class Base16IDGenerator
    {
        private int n;
        private object lockObject = new object();

        public Base16IDGenerator()
        {
            this.n = 0;
        }

        public Base16IDGenerator(int n)
        {
            this.n = n;
        }

        public string NextID
        {
            get
            {
                lock (this.lockObject)
                {
                    this.n = n + 1;
                    // The counter is incremented before formatting, so a fresh generator yields
                    // "000001" first; X6 pads to six digits but never truncates longer values.
                    return this.n.ToString("X6");
                }
            }
        }

        public void Init(int n)
        {
            lock (this.lockObject)
            {
                this.n = n;
            }
        }

    }
}
