/*
 * Runs clsUploadCloud, clsDownloadCloud and clsDeleteFile against a local S3 test server, and
 * checks the address each upload returns, how object keys are built from a directory and a name,
 * and the listing, info, existence and delete answers. Uploads are checked by downloading the same
 * key and comparing the bytes. All tests share one bucket, and test parallelization is turned off
 * for the assembly.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GartaLix.Pruebas
{
  /// <summary>
  /// Runs through stubs/run.sh, against moto's S3 server and the credentials service stand-in.
  /// </summary>
  public class PruebasS3
  {
    const string Bucket = "gartalix-pruebas";
    /// <summary>
    /// The returned address is built from the provider and bucket, not from the test server's
    /// endpoint.
    /// </summary>
    const string DominioWasabi = "https://s3.wasabisys.com/gartalix-pruebas/";

    /// <summary>
    /// A new instance is made for each test, so each test gets its own uploader.
    /// </summary>
    clsUploadCloud subidor = new clsUploadCloud(ProveedorS3.Wasabi, Bucket);

    static string ArchivoTemporal(byte[] datos)
    {
      var ruta = Path.GetTempFileName();
      File.WriteAllBytes(ruta, datos);
      return ruta;
    }

    static byte[] Descargar(ProveedorS3 proveedor, string key)
    {
      var ruta = Path.GetTempFileName();
      new clsDownloadCloud(proveedor, Bucket).Download(key, ruta);
      return File.ReadAllBytes(ruta);
    }

    /// <summary>
    /// Talks to the server without the library, for checks that the library does not expose; the
    /// endpoint comes from AWS_ENDPOINT_URL_S3.
    /// </summary>
    static IAmazonS3 ClienteDirecto()
    {
      return new AmazonS3Client("clave", "secreto", new AmazonS3Config { ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") });
    }

    [Theory]
    [InlineData(ProveedorS3.AmazonAWS, "https://gartalix-pruebas.s3.amazonaws.com/")]
    [InlineData(ProveedorS3.Wasabi, DominioWasabi)]
    [InlineData(ProveedorS3.Oracle, "https://objectstorage.us-ashburn-1.oraclecloud.com/n/YOUR_OCI_NAMESPACE/b/gartalix-pruebas/o/")]
    public void UploadFile_CadaProveedorDevuelveSuDireccionYSeDescarga(ProveedorS3 proveedor, string dominio)
    {
      var datos = Encoding.UTF8.GetBytes("contenido de " + proveedor);

      var url = new clsUploadCloud(proveedor, Bucket).UploadFile(ArchivoTemporal(datos), "proveedor/" + proveedor + ".txt", true);

      Assert.Equal(dominio + "proveedor/" + proveedor + ".txt", url);
      Assert.Equal(datos, Descargar(proveedor, "proveedor/" + proveedor + ".txt"));
    }

    [Fact]
    public async Task UploadFile_EnDirectorioArmaLaClaveYGuardaLaClase()
    {
      var ruta = ArchivoTemporal(new byte[] { 1, 2, 3 });
      var nombre = Path.GetFileName(ruta);

      // "docs" gets a slash added, "/" leaves just the file name, and " nuevo.txt " is trimmed and
      // stored with the given storage class.
      Assert.Equal(DominioWasabi + "docs/" + nombre, subidor.UploadFile(ruta, "docs", ""));
      Assert.Equal(DominioWasabi + nombre, subidor.UploadFile(ruta, "/", ""));
      Assert.Equal(DominioWasabi + "docs/nuevo.txt", subidor.UploadFile(ruta, "docs/", " nuevo.txt ", false, S3StorageClass.StandardInfrequentAccess));

      var lista = subidor.GetListFileInfo("docs/");
      // An upload that names no storage class is stored as STANDARD.
      Assert.Equal("STANDARD", lista.Single(f => f.KeyName == "docs/" + nombre).StorageClass);
      Assert.Equal("STANDARD_IA", lista.Single(f => f.KeyName == "docs/nuevo.txt").StorageClass);
      // True because the upload under "/" stored the file under its bare name.
      Assert.True(await subidor.ExisteFile(Bucket, nombre));
    }

    [Fact]
    public void UploadFile_ArchivoLocalInexistenteDevuelveError()
    {
      // A missing local file comes back as text starting with "Error:", not as an exception.
      Assert.StartsWith("Error:", subidor.UploadFile("/no/existe.txt", "clave.txt", true));
      Assert.StartsWith("Error:", subidor.UploadFile("/no/existe.txt", "docs", "", true, null));
    }

    [Fact]
    public void UploadFile_StreamArmaLaClave()
    {
      Assert.Equal(DominioWasabi + "flujo/a.txt", subidor.UploadFile(new MemoryStream(new byte[] { 1 }), " flujo ", "a.txt"));
      Assert.Equal(DominioWasabi + "flujo//b.txt", subidor.UploadFile(new MemoryStream(new byte[] { 2 }), "flujo/", "b.txt"));
      Assert.Equal(DominioWasabi + "c.txt", subidor.UploadFile(new MemoryStream(new byte[] { 3 }), null, "c.txt"));

      Assert.Equal(new byte[] { 2 }, Descargar(ProveedorS3.Wasabi, "flujo//b.txt"));
      Assert.Equal(new byte[] { 3 }, Descargar(ProveedorS3.Wasabi, "c.txt"));
    }

    [Fact]
    public void UploadText_GuardaElTextoEnUtf8()
    {
      Assert.Equal(DominioWasabi + "textos/hola.txt", subidor.UploadText("¡hola, año!", "textos", "hola.txt"));
      // An empty directory still puts a slash before the name, and null text stores an empty
      // object.
      Assert.Equal(DominioWasabi + "/vacio.txt", subidor.UploadText(null, "", "vacio.txt"));

      Assert.Equal("¡hola, año!", Encoding.UTF8.GetString(Descargar(ProveedorS3.Wasabi, "textos/hola.txt")));
      Assert.Empty(Descargar(ProveedorS3.Wasabi, "/vacio.txt"));
    }

    [Fact]
    public async Task UploadFileMultipart_SubeEnPartesYAbortaSiFalla()
    {
      // 11 MiB plus 7 bytes, so the upload takes more than one part; seed 1 makes the content the
      // same on every run.
      var datos = new byte[11 * 1024 * 1024 + 7];
      new Random(1).NextBytes(datos);

      Assert.Equal(DominioWasabi + "grande.bin", await subidor.UploadFileMultipart(ArchivoTemporal(datos), "grande.bin"));
      Assert.Equal(datos, Descargar(ProveedorS3.Wasabi, "grande.bin"));

      // An empty file sends no part, so completing fails and the upload is aborted.
      Assert.StartsWith("Error:", await subidor.UploadFileMultipart(ArchivoTemporal(new byte[0]), "vacio.bin"));
      // After the abort, no unfinished multipart upload remains in the bucket.
      Assert.Empty((await ClienteDirecto().ListMultipartUploadsAsync(Bucket)).MultipartUploads);
    }

    [Fact]
    public void GetFileInfo_TomaElUltimoQueEmpiezaIgual()
    {
      subidor.UploadText("12345", "info", "a.txt");
      subidor.UploadText("123", "info", "a.txt.bak");

      // "info/a.txt.bak" also starts with "info/a.txt" and sorts after it, so it is the one
      // returned, with size 3 and not 5.
      var info = subidor.GetFileInfo("info/a.txt");
      Assert.Equal("info/a.txt.bak", info.KeyName);
      Assert.Equal(3, info.Size);
      Assert.Equal("STANDARD", info.StorageClass);
      Assert.True(Math.Abs((DateTime.Now - info.LastModified).TotalMinutes) < 5);

      // A key that matches nothing gives an info object whose KeyName is null, not a null object.
      Assert.Null(subidor.GetFileInfo("info/no-existe").KeyName);
    }

    [Fact]
    public void GetListFileInfo_PorPrefijoYPorPaginas()
    {
      // 1001 objects is more than the 1000 keys S3 returns in one list page, so all of them appear
      // only if the listing follows the next pages.
      for (int i = 0; i < 1001; i++)
      {
        subidor.UploadText(i.ToString(), "paginas", i + ".txt");
      }
      // "paginasotra" starts with "paginas" but not with "paginas/", so the prefix filter must
      // leave it out.
      subidor.UploadText("x", "paginasotra", "x.txt");

      var lista = subidor.GetListFileInfo("paginas/");
      Assert.Equal(1001, lista.Select(f => f.KeyName).Distinct().Count());
      Assert.All(lista, f => Assert.StartsWith("paginas/", f.KeyName));
      Assert.Contains(subidor.GetListFileInfo(), f => f.KeyName == "paginasotra/x.txt");
    }

    [Fact]
    public async Task ExisteBucket_SoloElQueHay()
    {
      Assert.True(await subidor.ExisteBucket(Bucket));
      Assert.False(await subidor.ExisteBucket("gartalix-no-existe"));
    }

    [Fact]
    public async Task ExisteFile_SoloElQueSeLee()
    {
      subidor.UploadText("x", "existe", "si.txt");

      Assert.True(await subidor.ExisteFile(Bucket, "existe/si.txt"));
      Assert.False(await subidor.ExisteFile(Bucket, "existe/no.txt"));
    }

    [Fact]
    public void Download_ClaveInexistenteSeRelanza()
    {
      Assert.ThrowsAny<Exception>(() => Descargar(ProveedorS3.Wasabi, "no/existe.txt"));
    }

    [Fact]
    public async Task Delete_BorraYDiceSiPudo()
    {
      subidor.UploadText("x", "borrar", "a.txt");

      Assert.Equal("OK", await new clsDeleteFile(ProveedorS3.Wasabi, Bucket).Delete("borrar/a.txt"));
      Assert.False(await subidor.ExisteFile(Bucket, "borrar/a.txt"));
      // A bucket that does not exist gives "NOT OK" instead of an exception.
      Assert.Equal("NOT OK", await new clsDeleteFile(ProveedorS3.Wasabi, "gartalix-no-existe").Delete("a.txt"));
    }

    [Fact]
    public async Task UploadPartProgressEventCallback_EscribeLoTransferido()
    {
      var pedido = new PutObjectRequest { BucketName = Bucket, Key = "progreso.txt", ContentBody = "12345" };
      pedido.StreamTransferProgress += clsUploadCloud.UploadPartProgressEventCallback;
      var salida = new StringWriter();
      var anterior = Console.Out;

      // The console is put back in finally so that later tests still write to the real output.
      Console.SetOut(salida);
      try
      {
        await ClienteDirecto().PutObjectAsync(pedido);
      }
      finally
      {
        Console.SetOut(anterior);
      }

      // 5 of the 5 bytes in the body are reported as transferred.
      Assert.Contains("5/5", salida.ToString());
    }

    [Fact]
    public void Version_DeLaBibliotecaYDeCadaClase()
    {
      Assert.Equal("2.8", clsVersion.Version);
      Assert.Equal(new[] { "2.2", "2.3", "2.3" }, new[] { clsUploadCloud.VersionLib, clsDownloadCloud.VersionLib, clsDeleteFile.VersionLib });
    }
  }
}
