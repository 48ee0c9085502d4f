/*
 * Checks where the credentials that clsCredencialesS3.GetCredenciales returns come from: the
 * CLAVE_S3 and SECRET_S3 variables when both are set, otherwise a per-provider cache file in the
 * config folder, otherwise the service named by URL_CREDENCIALES. xUnit builds a new instance for
 * each test, so each test gets its own empty folder.
 */
using System;
using System.IO;
using Xunit;

namespace GartaLix.Pruebas
{
  /// <summary>
  /// Each test has its own ApplicationData (XDG_CONFIG_HOME), and the settings it changes are put
  /// back after it; the keys expected are those of stubs/Credenciales/appsettings.json.
  /// </summary>
  public class PruebasCredenciales : IDisposable
  {
    static readonly string[] Variables = { "CLAVE_S3", "SECRET_S3", "URL_CREDENCIALES", "XDG_CONFIG_HOME" };
    readonly string[] anteriores = Array.ConvertAll(Variables, Environment.GetEnvironmentVariable);
    readonly string carpeta = Directory.CreateTempSubdirectory().FullName;

    public PruebasCredenciales()
    {
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", carpeta);
    }

    public void Dispose()
    {
      // Puts back all four variables, including those a test never set, so no test leaves a value
      // behind for the next one.
      for (int i = 0; i < Variables.Length; i++)
      {
        Environment.SetEnvironmentVariable(Variables[i], anteriores[i]);
      }
    }

    [Fact]
    public void Entorno_SoloConClaveYSecretJuntos()
    {
      Environment.SetEnvironmentVariable("CLAVE_S3", "clave-entorno");
      Environment.SetEnvironmentVariable("SECRET_S3", "secreto-entorno");

      foreach (ProveedorS3 proveedor in Enum.GetValues(typeof(ProveedorS3)))
      {
        var credenciales = clsCredencialesS3.GetCredenciales(proveedor);
        Assert.Equal("clave-entorno", credenciales.Key);
        Assert.Equal("secreto-entorno", credenciales.Secret);
      }

      // With only the key left in the environment, the pair is no longer used and the key comes
      // from the service instead.
      Environment.SetEnvironmentVariable("SECRET_S3", null);
      Assert.Equal("clave-aws-pruebas", clsCredencialesS3.GetCredenciales(ProveedorS3.AmazonAWS).Key);
    }

    [Theory]
    [InlineData(ProveedorS3.AmazonAWS, "llaves-aws.json", "aws")]
    [InlineData(ProveedorS3.Wasabi, "llaves-was.json", "wasabi")]
    [InlineData(ProveedorS3.Oracle, "llaves-orc.json", "oracle")]
    public void SinCache_LasPideAlServicioYLasGuardaCifradas(ProveedorS3 proveedor, string archivo, string nombre)
    {
      var credenciales = clsCredencialesS3.GetCredenciales(proveedor);

      Assert.Equal("clave-" + nombre + "-pruebas", credenciales.Key);
      Assert.Equal("secreto-" + nombre + "-pruebas", credenciales.Secret);
      // The cache file must not hold the secret as plain text.
      Assert.DoesNotContain("secreto", File.ReadAllText(Path.Combine(carpeta, archivo)));
    }

    [Fact]
    public void ConCache_NoPideAlServicioSalvoConRewrite()
    {
      clsCredencialesS3.GetCredenciales(ProveedorS3.Wasabi);
      // From here the service address is one the test expects to get no answer from.
      Environment.SetEnvironmentVariable("URL_CREDENCIALES", "http://127.0.0.1:9/credenciales/");

      Assert.Equal("secreto-wasabi-pruebas", clsCredencialesS3.GetCredenciales(ProveedorS3.Wasabi).Secret);
      Assert.ThrowsAny<Exception>(() => clsCredencialesS3.GetCredenciales(ProveedorS3.Wasabi, true));
    }
  }
}
