namespace BraveTor.Commons
{
    public static class Enums
    {
        /// <summary>
        /// CommandParameter of the page navigation buttons; 0 is the back button, as the other
        /// pages compare it.
        /// </summary>
        public enum NavigationFlag
        {
            Back = 0,
        }
    }
}
