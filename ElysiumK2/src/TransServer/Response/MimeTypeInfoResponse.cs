/*
 * Adds input acceptance and MIME type data to the base response, both as single values (mime_type,
 * objective_flg, extensions) and as lists alongside component instance names and input keys.
 * extensions_list holds one string array per entry.
 */
namespace Elysium.K2.TransServer.Response
{
  public class MimeTypeInfoResponse: TransServerResponse
  {
    public bool accept_input
    {
      get;
      set;
    }

    public string[] component_instance_name_list
    {
      get;
      set;
    }

    public string mime_type
    {
      get;
      set;
    }

    public string[] mime_type_list
    {
      get;
      set;
    }

    public bool objective_flg
    {
      get;
      set;
    }

    public bool[] objective_flg_list
    {
      get;
      set;
    }

    public string[] extensions
    {
      get;
      set;
    }

    public string[][] extensions_list
    {
      get;
      set;
    }

    public string[] input_key_list
    {
      get;
      set;
    }
  }
}
