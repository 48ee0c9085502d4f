namespace GartaLix
{
    /// <summary>
    /// Identifica donde se aloja un bucket S3
    /// </summary>
    public enum ProveedorS3
    {
        /// <summary>
        /// Se aloja en Amazon AWS
        /// </summary>
        AmazonAWS,
        /// <summary>
        /// Se aloja en Wasabi
        /// </summary>
        Wasabi,
        /// <summary>
        /// Se aloja en Oracle
        /// </summary>
        Oracle

    }


    /// <summary>
    /// Identifica en que zona dentro de Amazon está el Bucket
    /// </summary>
    public enum S3Zone
    {
        /// <summary>
        /// Zona Este 1 de Amazon
        /// </summary>
        East1,
        /// <summary>
        /// Zona Este 2 de Amazon
        /// </summary>
        East2
    }
}
