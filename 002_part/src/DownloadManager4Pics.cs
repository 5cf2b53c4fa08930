/*
 * Adds game-specific server work to the shared download manager. On init it records the
 * advertising id once reported and queries the server time immediately. It fetches the manifest
 * JSON when an hour has passed since the last parsed one, repeats both on each application resume,
 * and retries the time query until one succeeds. The stored clock offset later builds an
 * encrypted, time-stamped request for a signed bundle URL, whose reply goes to the matching puzzle
 * group. Manifest replies that add groups or raise the JSON version replace the held info and the
 * saved file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Text;

public class DownloadManager4Pics : DownloadManager
{
  private const string SERVER_TIME_URL               = "http://cdn-p-access.example/time.php";
  private const string SERVER_KEYS_URL               = "http://cdn-p-access.example/priteza.php?key=";
  private const string SERVER_TIME_FORMAT            = "yyyy-MM-dd HH:mm:ss zzz";
  private const string URL_ENCRYPTION_KEY            = "YOUR_URL_ENCRYPTION_KEY";
  private readonly TimeSpan TIME_BETWEEN_MANIFEST_JSON_CHECKS = new TimeSpan(1, 0, 0);

  /// <summary>
  /// Server time minus local time, null until a time reply parses;
  /// generate_key_for_signed_url_request refuses to send while it is null.
  /// </summary>
  private TimeSpan? m_delta_time_between_local_and_server;
  /// <summary>
  /// MinValue makes the first do_server_queries fetch the manifest; it advances only on a parsed
  /// manifest, so failed fetches are retried on the next query.
  /// </summary>
  private DateTime m_last_time_we_queried_manifest_json = DateTime.MinValue;
  private string m_advertising_id = string.Empty;

  public static event Action s_new_puzzle_groups_available_from_server_event;
  public BundleDownloadInfo BundleDownloadInfo { get; set; }

  public static DownloadManager4Pics Instance
  {
    get 
    { 
      return DownloadManager.Instance as DownloadManager4Pics;
    }
  }

  protected override void init()
  {
    DeviceUtilities.OnAdvertiserIDObtained += (string id) => this.set_device_id(id); 
    do_server_queries();
    SessionManager.OnApplicationResumeEvent += do_server_queries;
    StartCoroutine(get_server_time_coroutine());
  }

  private void set_device_id(string device_id)
  {
    this.m_advertising_id = device_id;
  }

  // keep retrying until we get a valid server time
  private IEnumerator get_server_time_coroutine()
  {
    // Waits ten seconds before each attempt, including the first, and skips attempts while the
    // device reports no network.
    while (m_delta_time_between_local_and_server == null)
    {
      yield return new WaitForSeconds(10.0f);
      if (Application.internetReachability != NetworkReachability.NotReachable)
      {
        ask_server_for_time();  
      }
    }
  }

  /// <summary>
  /// The bool lets this method subscribe to OnApplicationResumeEvent and is ignored; time is always
  /// re-queried, the manifest only once an hour has passed.
  /// </summary>
  private void do_server_queries(bool unused = false)
  {
    ask_server_for_time();

    if (DateTime.Now > (m_last_time_we_queried_manifest_json + TIME_BETWEEN_MANIFEST_JSON_CHECKS))
    {
      ask_server_for_bundle_download_info();  
    }
  }

  public void ask_server_for_time()
  {
    base.ask_server_for_text(SERVER_TIME_URL, this.on_time_received_from_server);
  }

  private void on_time_received_from_server(string time_response)
  {
    DateTimeOffset server_ts;
    if (!string.IsNullOrEmpty(time_response) && DateTimeOffset.TryParse(time_response, out server_ts))
    {
      // For example, a server time of 12:00:05 against a local 12:00:00 gives +5 s, which is later
      // added to local time to estimate server time.
      m_delta_time_between_local_and_server = server_ts - DateTimeOffset.Now;
    }
  }

  public void ask_server_for_bundle_download_info()
  {
    base.ask_server_for_text(BundleDownloadInfo.ManifestJSONURL, this.on_bundle_download_info_received_from_server);
  }

  private void on_bundle_download_info_received_from_server(string json_response)
  {
    if (string.IsNullOrEmpty(json_response))
    {
      Debug.LogWarning("received empty response for bundle download info!");
      return;
    }
    
    BundleDownloadInfo bundle_download_info = BundleDownloadInfo.parse_download_info_json(json_response);
    BundleDownloadInfo old_info = this.BundleDownloadInfo;
    if (bundle_download_info != null)
    {
      m_last_time_we_queried_manifest_json = DateTime.Now;

      // Latest group numbers from the server minus groups already known; for example, latest 12
      // with 10 known gives 2 new regular groups.
      var num_new_regular_groups = bundle_download_info.BaseInfoProperty.latest_downloadable_group - PuzzleGroupManager.Instance.PuzzleGroupsTotal;
      var num_new_special_groups = bundle_download_info.BaseInfoProperty.latest_special_group - PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal;
      if (num_new_regular_groups > 0 || num_new_special_groups > 0)
      {
        Debug.LogWarning("JSON has new groups: " + num_new_regular_groups + ", special: " + num_new_special_groups);
        PuzzleGroupManager.Instance.create_groups_from_bundle_download_info(bundle_download_info, num_new_regular_groups, num_new_special_groups);
        this.BundleDownloadInfo = bundle_download_info;
        File.WriteAllText(ManifestJSONStoragePath, json_response);
        if (s_new_puzzle_groups_available_from_server_event != null)
        {
          s_new_puzzle_groups_available_from_server_event();  
        }
      }
      else if (old_info != null && 
        bundle_download_info.BaseInfoProperty.json_file_version > old_info.BaseInfoProperty.json_file_version)
      {
        // Without new groups, a higher json_file_version still replaces the held info and the
        // saved file, but no groups are created and no event is raised.
        Debug.LogWarning("server JSON file version (" + bundle_download_info.BaseInfoProperty.json_file_version + ") > local JSON file version (" + old_info.BaseInfoProperty.json_file_version + "), so replacing local version");
        this.BundleDownloadInfo = bundle_download_info;
        File.WriteAllText(ManifestJSONStoragePath, json_response);
      }
    }
  }
  
  /// <summary>
  /// Returns true only when a signed-URL request was sent; false when there is no manifest info, no
  /// such group, or no server offset yet.
  /// </summary>
  public bool generate_key_for_signed_url_request(int group_number, bool special)
  {
    if (BundleDownloadInfo != null)
    {
      if (special ? BundleDownloadInfo.get_special_group_info(group_number) != null : BundleDownloadInfo.get_group_info(group_number) != null)
      {
        string unsecure_url = special ? BundleDownloadInfo.get_special_unsigned_url(group_number) : BundleDownloadInfo.get_unsigned_url(group_number);
        var local_ts = DateTimeOffset.Now;

        if (m_delta_time_between_local_and_server != null)
        {
          var delta_ts = m_delta_time_between_local_and_server.Value;
          var remote_ts = local_ts + delta_ts;
          // A fixed string is sent while no advertising id has been reported.
          string advertising_id = string.IsNullOrEmpty(m_advertising_id) ? "0123456789" : m_advertising_id;
          // Joins the unsigned URL, the device id and the estimated server time with |; the UTF-8
          // bytes go to CryptoUtilities with URL_ENCRYPTION_KEY, and that same array is then
          // Base64-encoded into the query string.
          string message_to_encrypt = unsecure_url + "|" + advertising_id + "|" + remote_ts.ToString(SERVER_TIME_FORMAT);
          byte[] encrypted_bytes = Encoding.UTF8.GetBytes(message_to_encrypt);
          CryptoUtilities.gc_rc4_byte_encrypt(encrypted_bytes, URL_ENCRYPTION_KEY);
          string base64_encoded_encrypted_message = Convert.ToBase64String(encrypted_bytes);

          ask_server_for_signed_url(SERVER_KEYS_URL + base64_encoded_encrypted_message, group_number, special, on_signed_url_received_from_server);
          return true;
        }
        else
        {
          Debug.LogWarning("invalid local-server delta time!");
        }
      }
    }

    return false;
  }
  
  private void on_signed_url_received_from_server(string signed_url_response, int group_number_that_initiated_request, bool special)
  {
    // Group numbers are one-based while the lookups take indexes, so group 3 maps to index 2;
    // special groups come from the puzzle pack list.
    var group_index = group_number_that_initiated_request - 1;
    PuzzleGroup puzzle_group;
    if (special)
    {
      puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);
    }
    else
    {
      puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(group_index);
    }
    if (puzzle_group != null)
    {
      // A null reply, which a failed text download gives, or one containing error marks the
      // group's download as failed; otherwise the reply becomes its download URL and bundle
      // loading starts.
      if (string.IsNullOrEmpty(signed_url_response))
      {
        puzzle_group.download_failed();
      }
      else if (signed_url_response.Contains("error"))
      {
        Debug.LogWarning("signed url error: " + signed_url_response);
        puzzle_group.download_failed();
      }
      else
      {
        puzzle_group.DownloadURL = signed_url_response;
        puzzle_group.load_asset_bundle(false);
      }
    }
  }

  public static string ManifestJSONStoragePath
  {
    get
    {
      return SaveStateExporter.get_save_file_directory() + "/manifest.json";
    }
  }

  /// <summary>
  /// Plain pass-throughs to ask_server_for_text; the caller's handler gets the body or null.
  /// </summary>
  public void ask_for_cross_promo_json(string URL, Action<string> on_text_received_from_server)
  {
    base.ask_server_for_text(URL, on_text_received_from_server);
  }

  public void ask_for_affiliate_version(string URL, Action<string> on_text_received_from_server)
  {
    base.ask_server_for_text(URL, on_text_received_from_server);
  }

  public void ask_for_affiliate_link_file(string URL, Action<string> on_text_received_from_server)
  {
    base.ask_server_for_text(URL, on_text_received_from_server);
  }
}
