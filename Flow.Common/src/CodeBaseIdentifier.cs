namespace Flow.Common
{
    internal class CodeBaseIdentifier
    {
        public enum ProductId
        {
            BRN, ST2, ELC, NID
        }

    } //end class CodeBaseIdentifier


} // end namespace Flow.Common
