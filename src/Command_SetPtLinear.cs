/*
 * Runs the SetPtLinear command by feeding a decrypted script to Rhino's RunScript. The first run
 * loads the SetPtLinear resource from ScriptCode, decrypts it with DecryptString and turns it into
 * a -_RunScript command cached in m_script. Later runs skip loading and reuse that command.
 */
using System;
using Rhino;
using Rhino.Runtime;
using Rhino.Commands;
using System.Security.Cryptography;
using System.Text;

[CommandStyle(Style.ScriptRunner)]
public class Command_SetPtLinear : Rhino.Commands.Command
{
  string m_script;
  public override string EnglishName { get { return "SetPtLinear"; } }
  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();
    if (m_script == null)
    {
      var resman = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      string script = resman.GetString("SetPtLinear");
      // A missing resource fails the run without caching, so it is retried next time.
      if (script == null)
      {
        RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
        return Result.Failure;
      }
      m_script = DecryptString(script);
      // For decrypted text X the command becomes "-_RunScript ( X )".
      m_script = string.Format("-_RunScript ( {0} )", m_script);
    }
    // RunScript true maps to Success; false maps to Cancel.
    if (RhinoApp.RunScript(m_script, false))
      return Result.Success;
    return Result.Cancel;
  }
  /// <summary>
  /// Base64 decoding, then 128-bit AES-CBC with PKCS7 padding using the GUID's 16 bytes as key and
  /// IV, then UTF-8 decoding.
  /// </summary>
  string DecryptString(string text)
  {
    if (text == null) throw new ArgumentNullException("text");
    if (text.Length == 0) return string.Empty;
    var encrypted = Convert.FromBase64String(text);
    var aes = new RijndaelManaged();
		aes.KeySize = 128;
    aes.BlockSize = 128;
    var guid = new Guid("82d2769d-fa22-dd0d-63cd-2124f4767417");
    aes.Key = guid.ToByteArray();
    aes.IV = guid.ToByteArray();
    aes.Mode = CipherMode.CBC;
    aes.Padding = PaddingMode.PKCS7;
    var aesDecrypt = aes.CreateDecryptor();
    byte[] bytes = aesDecrypt.TransformFinalBlock(encrypted, 0, encrypted.Length);
    return Encoding.UTF8.GetString(bytes);
  }
}
