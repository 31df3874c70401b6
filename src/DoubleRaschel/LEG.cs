namespace DoubleRaschel
{
    /// <summary>
    /// A leg from a loop to the node that it links to. It is built like a sinker leg, whose fields
    /// and tube mesh it shares, and adds its side type and the treated flag.
    /// </summary>
    public class LEG : SLEG
    {
        public LEG_TYPE lt;
        public bool isTreated;
    }
}
