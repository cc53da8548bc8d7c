/*
 * A boolean that can be read without changing it (Peek) or consumed (Take). Take returns true
 * once, then false until Set(true) is called again.
 */
using System;

namespace ChoppingTrees
{
    [Serializable]
    public struct Flag
    {
        private bool value;

        public Flag(bool value)
        {
            this.value = value;
        }

        public bool Peek()
        {
            return value;
        }

        public void Set(bool value)
        {
            this.value = value;
        }

        /// <summary>
        /// Take returns the old value and always leaves the flag false.
        /// </summary>
        public bool Take()
        {
            if (value)
            {
                value = false;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
