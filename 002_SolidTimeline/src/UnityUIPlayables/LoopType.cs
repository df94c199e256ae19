namespace UnityUIPlayables
{
    public enum LoopType
    {
        /// <summary>
        /// If the playable reaches its end, it jumps to the first time and starts again.
        /// </summary>
        Repeat,
        /// <summary>
        /// Reverse and PingPong are alternatives to restarting at the end.
        /// </summary>
        Reverse,
        PingPong
    }
}
