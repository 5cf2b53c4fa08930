/*
 * Runs HTTP downloads as coroutines on one shared manager. Each public ask_ method wraps a URL and
 * the caller's callback in a private request object. It then starts that object's fetch coroutine,
 * with the object's own on_response_received as the completion callback, and keeps the object in a
 * list. The fetch reports either the result or a null or empty failure value. on_response_received
 * forwards it to the caller and removes the request from the list held by the shared Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DownloadManager : MonoBehaviour {
  /// <summary>
  /// Seconds a bundle download may go without any progress change before get_bundle_from_server
  /// gives up.
  /// </summary>
  protected const int DOWNLOAD_TIMEOUT = 30;
      
  /// <summary>
  /// Fetches one image; the coroutine's handler is this object's on_response_received, which relays
  /// to the caller's handler stored here.
  /// </summary>
  private class TextureRequest
  {
    private Action<string, Texture2D> m_texture_response_handler;

    protected string m_remote_url = string.Empty;
    
    public TextureRequest(string remote_url, Action<string, Texture2D> texture_response_handler)
    {
      m_remote_url = remote_url;
      m_texture_response_handler = texture_response_handler;
    }

    /// <summary>
    /// On an empty URL or a WWW error the handler receives an empty string and a null texture; on
    /// success it gets the URL reported by WWW and the decoded texture.
    /// </summary>
    public IEnumerator get_texture_response_from_server(Action<string, Texture2D> response_handler)
    {
      if (string.IsNullOrEmpty(m_remote_url))
      {
        Debug.LogWarning("remote URL is empty!");
        
        if (response_handler != null)
        {
          response_handler(string.Empty, null);  
        }
        
        yield break;
      }

      using (WWW www = new WWW(m_remote_url))
      {
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
          Debug.LogError(www.error + ": " + m_remote_url);
			
          if (response_handler != null)
          {
            response_handler(string.Empty, null);  
          }
          
          yield break;
        }

        if (response_handler != null)
        {
          response_handler(www.url, www.texture);
        }
      }
    }

    public virtual void on_response_received(string url, Texture2D texture_response)
    {
      if (m_texture_response_handler != null)
      {
        m_texture_response_handler(url, texture_response);
      }
      // Removal goes through the static Instance, so a finished request clears itself from the
      // shared manager's list after the caller has been notified.
      Instance.remove_texture_request_from_list(this);
    }
  }

  /// <summary>
  /// Same flow as TextureRequest, but every failure path delivers null text.
  /// </summary>
  private class TextRequest
  {
    private Action<string> m_text_response_handler;

    protected string m_remote_url = string.Empty;
    
    public TextRequest(string remote_url, Action<string> text_response_handler)
    {
      m_remote_url = remote_url;
      m_text_response_handler = text_response_handler;
    }

    public IEnumerator get_text_response_from_server(Action<string> response_handler)
    {
      if (string.IsNullOrEmpty(m_remote_url))
      {
        Debug.LogWarning("remote URL is empty!");
        
        if (response_handler != null)
        {
          response_handler(null);  
        }

        yield break;
      }

      using (WWW www = new WWW(m_remote_url))
      {
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
          Debug.LogError(www.error + ": " + m_remote_url);
			
          if (response_handler != null)
          {
            response_handler(null);  
          }
          
          yield break;
        }

        if (response_handler != null)
        {
          response_handler(www.text);
        }
      }
    }

    public virtual void on_response_received(string text_response)
    {
      if (m_text_response_handler != null)
      {
        m_text_response_handler(text_response);
      }
      Instance.remove_text_request_from_list(this);
    }
  }

  /// <summary>
  /// Text request whose base handler is passed as null; it reports the response together with the
  /// puzzle group id and special flag captured at construction, so the callback knows which group
  /// asked.
  /// </summary>
  private class SignedURLRequest : TextRequest
  {
    private Action<string, int, bool> m_signed_url_response_handler;
    private int m_requesting_puzzle_group_id = -1;
    private bool m_requesting_puzzle_group_special = false;

    public SignedURLRequest(string remote_url, int requesting_puzzle_group_id, bool special, Action<string, int, bool> signed_url_response_handler) : 
      base(remote_url, null)
    {
      m_requesting_puzzle_group_id = requesting_puzzle_group_id;
      m_requesting_puzzle_group_special = special;
      m_signed_url_response_handler = signed_url_response_handler;
    }

    /// <summary>
    /// Replaces the base behaviour entirely, so the list removal is repeated here because base is
    /// not called.
    /// </summary>
    public override void on_response_received(string text_response)
    {
      if (m_signed_url_response_handler != null)
      {
        m_signed_url_response_handler(text_response, m_requesting_puzzle_group_id, m_requesting_puzzle_group_special);
      }
      Instance.remove_text_request_from_list(this);
    }
  }

  /// <summary>
  /// Downloads or cache-loads a versioned asset bundle, instantiates its main asset and hands the
  /// resulting GameObject, or null on any failure, to the caller.
  /// </summary>
  private class AssetBundleRequest
  {
    protected string m_remote_url = string.Empty;
    /// <summary>
    /// Version passed to Unity's cache; LoadFromCacheOrDownload reuses a cached copy only when both
    /// the URL and this version match.
    /// </summary>
    private int m_bundle_version_number = 0;
    private Action<float> m_download_progress_update_handler;
    private Action<GameObject> m_asset_bundle_load_attempt_finished_handler;

    public AssetBundleRequest(string remote_url, int bundle_version, Action<float> download_progress_update_handler, Action<GameObject> asset_bundle_load_attempt_finished_handler)
    {
      m_remote_url = remote_url;
      m_bundle_version_number = bundle_version;
      m_download_progress_update_handler = download_progress_update_handler;
      m_asset_bundle_load_attempt_finished_handler = asset_bundle_load_attempt_finished_handler;
    }

    public IEnumerator get_bundle_from_server(Action<AssetBundle> response_handler)
    {
      if (string.IsNullOrEmpty(m_remote_url))
      {
        Debug.LogWarning("remote URL is empty!");
        
        if (response_handler != null)
        {
          response_handler(null);  
        }

        yield break;
      }

      // Unity's cache must be ready before LoadFromCacheOrDownload or IsVersionCached are used;
      // this polls once per frame.
      while (!Caching.ready)
      {
        yield return null;
      }

      using (WWW www = WWW.LoadFromCacheOrDownload(m_remote_url, m_bundle_version_number))
      {
        System.DateTime previous_ts = DateTime.Now;
        bool timeout_triggered = false;
        float previous_progress = 0.0f;
        // Polls by hand instead of yielding the WWW, so progress can be reported each frame and a
        // stalled download detected.
        while (!www.isDone)
        {
          if (m_download_progress_update_handler != null)
          {
            m_download_progress_update_handler(www.progress);
          }

          // The stall clock restarts whenever progress moves; while progress stays equal, the time
          // since the last change is measured.
          if (previous_progress != www.progress)
          {
            previous_progress = www.progress;
            previous_ts = System.DateTime.Now;
          }
          else
          {
            var ts = DateTime.Now.Subtract(previous_ts);
            // Compares the Seconds component of that elapsed span with DOWNLOAD_TIMEOUT; for
            // example, after a 30.4 s stall Seconds is 30 and the download is abandoned.
            if (ts.Seconds == DOWNLOAD_TIMEOUT)
            {
              timeout_triggered = true;
              break;
            }
          }
          yield return new WaitForEndOfFrame();
        }

        if (timeout_triggered)
        {
          Debug.LogError("Downloaded failed because of timeout for " + m_remote_url);
          if (response_handler != null)
          {
            response_handler(null);
          }
          yield break;
        }

        if (www.error != null)
        {
          Debug.LogError(www.error + ": " + m_remote_url);

          if (response_handler != null)
          {
            response_handler(null);
          }

          yield break;
        }

        // A final 1.0 is sent because the loop stops as soon as isDone turns true and may never
        // have reported full progress.
        if (m_download_progress_update_handler != null)
        {
          m_download_progress_update_handler(1.0f);
        }

        if (response_handler != null)
        {
          response_handler(www.assetBundle);  
        }
      }
    }

    /// <summary>
    /// Reads only from the local cache: if this URL and version are not cached, it reports null
    /// without downloading, and no progress is reported.
    /// </summary>
    public IEnumerator get_bundle_from_cache(Action<AssetBundle> response_handler)
    {
      if (string.IsNullOrEmpty(m_remote_url))
      {
        Debug.LogWarning("remote URL is empty!");
        
        if (response_handler != null)
        {
          response_handler(null);  
        }

        yield break;
      }

      while (!Caching.ready)
      {
        yield return null;
      }

      if (!Caching.IsVersionCached(m_remote_url, m_bundle_version_number))
      {
        Debug.LogWarning(m_remote_url + " isn't cached!");

        if (response_handler != null)
        {
          response_handler(null);  
        }

        yield break;
      }

      using (WWW www = WWW.LoadFromCacheOrDownload(m_remote_url, m_bundle_version_number))
      {
        yield return www;
        
        if (www.error != null)
        {
          Debug.LogError(www.error + ": " + m_remote_url);
          
          if (response_handler != null)
          {
            response_handler(null);  
          }
          
          yield break;
        }
        
        if (response_handler != null)
        {
          response_handler(www.assetBundle);
        }
      }
    }

    /// <summary>
    /// Shared completion for both bundle paths; a null bundle, or a main asset that is not a
    /// GameObject, gives the caller's handler null.
    /// </summary>
    public virtual void on_response_received(AssetBundle bundle)
    {
      if (bundle != null)
      {
        GameObject game_object = GameObject.Instantiate(bundle.mainAsset) as GameObject;
      
        if (game_object != null)
        {
          if (m_asset_bundle_load_attempt_finished_handler != null)
          {
            m_asset_bundle_load_attempt_finished_handler(game_object);
          }
        }
        else
        {
          Debug.LogError("failed to instantiate from asset bundle!");
          
          if (m_asset_bundle_load_attempt_finished_handler != null)
          {
            m_asset_bundle_load_attempt_finished_handler(null);
          }
        }

        // Unload(false) releases the bundle but leaves assets already loaded from it, so the
        // instantiated object stays intact.
        bundle.Unload(false);
      }
      else
      {
        Debug.LogError("asset bundle response from server is null!");
        
        if (m_asset_bundle_load_attempt_finished_handler != null)
        {
          m_asset_bundle_load_attempt_finished_handler(null);
        }
      }
      
      Instance.remove_asset_bundle_request_from_list(this);
    }
  }

  /// <summary>
  /// Requests in flight; entries are added when a request starts and removed from the shared
  /// Instance's lists when it completes.
  /// </summary>
  private List<TextRequest> m_text_requests = new List<TextRequest>();
  private List<AssetBundleRequest> m_asset_bundle_requests = new List<AssetBundleRequest>();
  private List<TextureRequest> m_texture_requests = new List<TextureRequest>();

  protected static DownloadManager s_instance = null;
  /// <summary>
  /// Only the first manager to wake becomes the shared instance and runs init; later copies do
  /// neither.
  /// </summary>
  private void Awake()
  {
    if (s_instance == null)
    {
      s_instance = this;
      init();
    }
  }

  /// <summary>
  /// Fallback for access before any Awake: finds a scene object named DownloadManager, which must
  /// exist and carry this component, and runs init on it.
  /// </summary>
  protected static DownloadManager Instance
  {
    get
    {
      if (s_instance == null)
      {
        s_instance = GameObject.Find("DownloadManager").GetComponent<DownloadManager>();
        s_instance.init();
      }

      return s_instance;
    }
  }
  
  /// <summary>
  /// Subclass hook, called once by whichever of Awake or Instance first sets the shared instance.
  /// </summary>
  protected virtual void init()
  {
  }

  /// <summary>
  /// text_response_handler later receives the body, or null on an empty URL or a download error.
  /// </summary>
  public void ask_server_for_text(string remote_url, Action<string> text_response_handler)
  {
    TextRequest tr = new TextRequest(remote_url, text_response_handler);
    StartCoroutine(tr.get_text_response_from_server(tr.on_response_received));
    m_text_requests.Add(tr);
  }

  /// <summary>
  /// Stored in the text list because it shares the text fetch and the text-list removal.
  /// </summary>
  public void ask_server_for_signed_url(string remote_url, int requesting_puzzle_group_id, bool special, Action<string, int, bool> signed_url_response_handler)
  {
    SignedURLRequest tr = new SignedURLRequest(remote_url, requesting_puzzle_group_id, special, signed_url_response_handler);
    StartCoroutine(tr.get_text_response_from_server(tr.on_response_received));
    m_text_requests.Add(tr);
  }

  /// <summary>
  /// download_progress_update_handler gets WWW progress each frame and 1.0 on success; the finished
  /// handler gets the instantiated GameObject or null.
  /// </summary>
  public void ask_server_for_asset_bundle(string remote_url, int bundle_version, Action<float> download_progress_update_handler, Action<GameObject> asset_bundle_load_attempt_finished_handler)
  {
    AssetBundleRequest abr = new AssetBundleRequest(remote_url, bundle_version, download_progress_update_handler, asset_bundle_load_attempt_finished_handler);
    StartCoroutine(abr.get_bundle_from_server(abr.on_response_received));
    m_asset_bundle_requests.Add(abr);
  }

  public void ask_cache_for_asset_bundle(string url_needed_for_cache_check, int bundle_version, Action<GameObject> asset_bundle_load_attempt_finished_handler)
  {
    AssetBundleRequest abr = new AssetBundleRequest(url_needed_for_cache_check, bundle_version, null, asset_bundle_load_attempt_finished_handler);
    StartCoroutine(abr.get_bundle_from_cache(abr.on_response_received));
    m_asset_bundle_requests.Add(abr);
  }

  public void ask_server_for_texture(string remote_url, Action<string, Texture2D> texture_response_handler)
  {
    TextureRequest request = new TextureRequest(remote_url, texture_response_handler);
    StartCoroutine(request.get_texture_response_from_server(request.on_response_received));
    m_texture_requests.Add(request);
  }

  /// <summary>
  /// A failed Remove only logs a warning; these private lists are not read anywhere else in this
  /// class.
  /// </summary>
  private void remove_text_request_from_list(TextRequest request)
  {
    if (!m_text_requests.Remove(request))
    {
      Debug.LogWarning("failed to remove " + request.ToString() + " from m_text_requests!");
    }
  }

  private void remove_texture_request_from_list(TextureRequest request)
  {
    if (!m_texture_requests.Remove(request))
    {
      Debug.LogWarning("failed to remove " + request.ToString() + " from m_text_requests!");
    }
  }
  
  private void remove_asset_bundle_request_from_list(AssetBundleRequest request)
  {
    if (!m_asset_bundle_requests.Remove(request))
    {
      Debug.LogWarning("failed to remove " + request.ToString() + " from m_asset_bundle_requests!");
    }
  }
}
