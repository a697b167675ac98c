/*
 * Runs an embedded, encrypted Python script as the ArrowsByCrvs command. On first use RunCommand
 * pulls the ArrowsByCrvs resource from ScriptCode, decrypts it with DecryptString and compiles it
 * into m_compiledCode. Later runs reuse that compiled code and the PythonScript in m_script, only
 * pointing the script at the current document and setting __name__ first.
 */
using System;
using System.IO;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using System.Security.Cryptography;
using Rhino.Runtime;

[CommandStyle(Style.ScriptRunner)]
public class Command_ArrowsByCrvs : Command
{
  public override string EnglishName { get { return "ArrowsByCrvs"; } }

  PythonScript m_script;
  PythonCompiledCode m_compiledCode;
  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();
    if (m_compiledCode == null)
    {
      var resman = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      string py_script = resman.GetString("ArrowsByCrvs");
      py_script = DecryptString(py_script);
      
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(py_script);
    }

    // A null compile result ends the run with Failure; nothing is cached, so the next run retries
    // the load.
    if (m_compiledCode == null)
    {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    m_script.ScriptContextDoc = doc;
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);
    return Result.Success;
  }

  /// <summary>
  /// Turns Base64 text into bytes and decrypts them with 128-bit AES (CBC, PKCS7), taking the
  /// GUID's 16 bytes as both key and IV, then decodes UTF-8. Null input throws
  /// ArgumentNullException and empty input returns an empty string.
  /// </summary>
  string DecryptString(string text)
  {
    if (text == null)
      throw new ArgumentNullException("text");
    if (text.Length == 0)
      return string.Empty;
    byte[] encrypted = Convert.FromBase64String(text);
    RijndaelManaged aes = new RijndaelManaged();
    aes.KeySize = 128;
    aes.BlockSize = 128;
    Guid guid = new Guid("168912ae-dc48-c211-1bb9-754411d60696");
    aes.Key = guid.ToByteArray();
    aes.IV = guid.ToByteArray();
    aes.Mode = CipherMode.CBC;
    aes.Padding = PaddingMode.PKCS7;
    ICryptoTransform aesDecrypt = aes.CreateDecryptor();
    byte[] bytes = aesDecrypt.TransformFinalBlock(encrypted, 0, encrypted.Length);
    return Encoding.UTF8.GetString(bytes);
  }
}
