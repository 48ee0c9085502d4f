/*
 * Downloads one object from a bucket into a local file. The constructor chooses credentials,
 * endpoint and region the same way the delete class does. Download then reuses that client through
 * a TransferUtility.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Util;
using System;
using Amazon.S3.Transfer;

namespace GartaLix
{
  public class clsDownloadCloud
  {
    private IAmazonS3 s3Client;
    private string keyAWS;
    private string secretAWS;
    private string Bucket;
    private ProveedorS3 Proveedor;
    private string domainResponse;
    public static string VersionLib = "2.3";

    public clsDownloadCloud(ProveedorS3 _Proveedor, string _Bucket, S3Zone zona = S3Zone.East2)
    {
      Proveedor = _Proveedor;
      Bucket = _Bucket;

      var credenciales = GartaLix.clsCredencialesS3.GetCredenciales(_Proveedor);
      this.keyAWS = credenciales.Key;
      this.secretAWS = credenciales.Secret;

      domainResponse = "https://s3.wasabisys.com/" + Bucket + @"/";

      // The Wasabi-style config gets a 30-minute timeout and the us-east-2 host for East2, and
      // AWS_ENDPOINT_URL_S3 overrides it. AmazonAWS and Oracle later replace the client with a
      // region-endpoint one, so neither setting reaches them.
      var configWasabi = new AmazonS3Config
      {
        ServiceURL = "https://s3.wasabisys.com",
        Timeout = TimeSpan.FromMinutes(30)
      };

      if (zona == S3Zone.East2)
      {
        configWasabi.ServiceURL = "https://s3.us-east-2.wasabisys.com";
      }
      configWasabi.ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") ?? configWasabi.ServiceURL;


      s3Client = new AmazonS3Client(keyAWS, secretAWS, configWasabi);

      if (Proveedor == ProveedorS3.AmazonAWS)
      {
        s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast2);

        if (zona == S3Zone.East1)
        {
          s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast1);
        }

        domainResponse = "https://" + Bucket + ".s3.amazonaws.com/";
      }

      if (Proveedor == ProveedorS3.Oracle)
      {
        s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast2);

        if (zona == S3Zone.East1)
        {
          s3Client = new AmazonS3Client(keyAWS, secretAWS, RegionEndpoint.USEast1);
        }

        domainResponse = "https://objectstorage.us-ashburn-1.oraclecloud.com/n/YOUR_OCI_NAMESPACE/b/" + Bucket + @"/o/";
      }

    }

    /// <summary>
    /// Blocks until the transfer ends and writes Key's contents to filePath. Failures are printed
    /// in full and rethrown, unlike the string results of the upload and delete classes.
    /// </summary>
    public void Download(string Key, string filePath)
    {
      try
      {
        TransferUtility utility = new TransferUtility(s3Client);

        utility.Download(filePath, Bucket, Key);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
        throw;
      }
    }

  }
}
