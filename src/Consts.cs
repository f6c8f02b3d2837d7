namespace ValleRio
{
    public static class Consts
    {
        public const string TAG_ENCRYPTED = "ENC:"; // prefix of a value the store encrypted in the order XML
    }
}
