/*
 * Loads a table of store-specific affiliate links keyed by puzzle id, then keeps it current from a
 * download server. Awake reads the saved copy in persistentDataPath, or the bundled Resources
 * asset if there is none, and decrypts and parses it into m_song_links and LinkFileVersion. It
 * then asks DownloadManager4Pics for the remote version string, and only if that differs from
 * LinkFileVersion does it request the full link file. A downloaded file is parsed into a fresh
 * dictionary: the old one is restored on failure, and on success the raw text is saved for the
 * next launch. Lookups prefix the puzzle id with the key of the current platform's store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AffiliateLinkingPromo : MonoBehaviour
{
    /// <summary>
    /// Base directory for both the version file and the link file downloads, returned by
    /// get_base_url.
    /// </summary>
    public const string DOWNLOAD_URL_DIR_PRITEZA = "http://cdn-p.downloads.example/priteza/";

    /// <summary>
    /// Key passed to CryptoUtilities.gc_rc4_decrypt for every link file, whether saved, bundled or
    /// downloaded.
    /// </summary>
    public const string SECRET_FILE = "SECRET_FILE_KEY_PLACEHOLDER";
    public const string AFFILIATE_LINK_FILE = "affiliate_links.json";
    public const string AFFILIATE_VERSION_FILE = "affiliate_version.txt";

    /// <summary>
    /// JSON field names; the three store keys also serve as prefixes of the m_song_links keys.
    /// </summary>
    protected const string LINKS_KEY = "links";
    protected const string VERSION_KEY = "version";
    protected const string APPLE_KEY = "apple";
    protected const string AMAZON_KEY = "amazon";
    protected const string GOOGLE_KEY = "google";
    protected const string PUZZLE_ID_KEY = "puzzle_id";

    /// <summary>
    /// Maps store key plus puzzle id to a url, e.g. "apple" and "7" give the key "apple7"; replaced
    /// by a new dictionary on each download.
    /// </summary>
    protected Dictionary<string, string> m_song_links = new Dictionary<string, string>();

    // instance
    private static AffiliateLinkingPromo s_instance = null;
    /// <summary>
    /// Holds the most recently awoken component and stays null before any Awake.
    /// </summary>
    public static AffiliateLinkingPromo Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Version read by the last parse_link_file call, or null if nothing parsed; compared with the
    /// downloaded version string.
    /// </summary>
    public string LinkFileVersion { get; set; }

    // Use this for initialization
    void Awake()
    {
        s_instance = this;

        // Loading first gives LinkFileVersion a value before the remote version is compared
        // against it.
        load_affiliate_file();

        check_file_version();
    }

    protected void load_affiliate_file()
    {
        // Any exception while reading or parsing is swallowed, so Awake still goes on to the
        // version check.
        try
        {
            string encoded_affiliate_links = string.Empty;
            // Saved and bundled files are both stored encrypted, the same form a download arrives
            // in.
            bool is_encoded = true;

            // check first a saved file
            if (File.Exists(Application.persistentDataPath + "/" + AFFILIATE_LINK_FILE))
            {
                encoded_affiliate_links = File.ReadAllText(Application.persistentDataPath + "/" + AFFILIATE_LINK_FILE);
            }
            else // if no saved file, initialize with the default bundled file
            {
                // Resources.Load takes the asset name without extension, so "affiliate_links.json"
                // becomes "affiliate_links".
                string resource_name = AFFILIATE_LINK_FILE.Replace(".json", string.Empty);
                TextAsset json_text = Resources.Load(resource_name, typeof(TextAsset)) as TextAsset;
                if (json_text == null)
                {
                    // With no bundled asset the links stay empty and LinkFileVersion stays null,
                    // so any non-empty remote version triggers a download.
                    return;
                }

                encoded_affiliate_links = json_text.text;
            }

            // The result is ignored; a partial parse keeps whatever entries were added before it
            // stopped.
            parse_link_file(encoded_affiliate_links, is_encoded);
        }

        catch (Exception)
        {
        }
    }

    protected bool parse_link_file(string json_str, bool encoded)
    {
        try
        {
            string json_decoded = string.Empty;
            if (encoded)
            {
                // The key is SECRET_FILE; an empty result makes the parse fail below.
                json_decoded = CryptoUtilities.gc_rc4_decrypt(SECRET_FILE, json_str);
            }
            else
            {
                json_decoded = json_str;
            }

            if (string.IsNullOrEmpty(json_decoded))
            {
                return false;
            }

            Hashtable ht = JSONUtility.decode_json(json_decoded) as Hashtable;
            if (ht == null)
            {
                return false;
            }

            // read version identifier
            if (!ht.ContainsKey(VERSION_KEY))
            {
                return false;
            }

            // A version that is not a JSON string becomes null here.
            LinkFileVersion = ht[VERSION_KEY] as string;

            // read links
            if (!ht.ContainsKey(LINKS_KEY))
            {
                return false;
            }

            ArrayList links = ht[LINKS_KEY] as ArrayList;
            if (links == null)
            {
                return false;
            }

            // links is an array of objects each containing a puzzle id and a url
            foreach (Hashtable link in links)
            {
                // Entries without a non-empty puzzle id are skipped; each of the three stores is
                // then added only if its key is present.
                if (!link.Contains(PUZZLE_ID_KEY))
                {
                    continue;
                }

                string puzzle_id = link[PUZZLE_ID_KEY] as string;
                if (string.IsNullOrEmpty(puzzle_id))
                {
                    continue;
                }

                string url_str = string.Empty;

                if (link.ContainsKey(APPLE_KEY))
                {
                    url_str = link[APPLE_KEY] as string;
                    // An empty url for one store skips the remaining stores of this entry too,
                    // since continue moves to the next entry.
                    if (string.IsNullOrEmpty(url_str))
                    {
                        continue;
                    }

                    // Dictionary.Add throws on a duplicate key, which the catch below turns into a
                    // false result.
                    m_song_links.Add(APPLE_KEY + puzzle_id, url_str);
                }

                if (link.ContainsKey(AMAZON_KEY))
                {
                    url_str = link[AMAZON_KEY] as string;
                    if (string.IsNullOrEmpty(url_str))
                    {
                        continue;
                    }

                    m_song_links.Add(AMAZON_KEY + puzzle_id, url_str);
                }

                if (link.ContainsKey(GOOGLE_KEY))
                {
                    url_str = link[GOOGLE_KEY] as string;
                    if (string.IsNullOrEmpty(url_str))
                    {
                        continue;
                    }

                    m_song_links.Add(GOOGLE_KEY + puzzle_id, url_str);
                }
            }
        }

        catch (Exception)
        {
            // Also covers a links element that is not a Hashtable, which makes the foreach cast
            // throw.
            return false;
        }

        return true;
    }

    public string get_affiliate_link_for_puzzle(string id)
    {
        // Builds the lookup key from the platform, e.g. id "12" becomes "apple12" on iOS and
        // "google12" on any platform that is neither iOS nor Amazon.
        if (Platforms.IsiOS)
        {
            id = APPLE_KEY + id;
        }
        else if (Platforms.IsAmazon)
        {
            id = AMAZON_KEY + id;
        }
        else
        {
            id = GOOGLE_KEY + id;
        }

        if (m_song_links.ContainsKey(id))
        {
            return m_song_links[id];
        }

        // Null means no link exists for this puzzle on the current store.
        return null;
    }

    protected string get_base_url()
    {
        return DOWNLOAD_URL_DIR_PRITEZA;
    }

    protected void check_file_version()
    {
        // The answer arrives later through version_file_downloaded.
        DownloadManager4Pics.Instance.ask_for_affiliate_version(get_base_url() + AFFILIATE_VERSION_FILE, version_file_downloaded);
    }

    protected void version_file_downloaded(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return;
        }

        // A null LinkFileVersion never equals a non-empty version, so a missing local file always
        // leads to a download.
        if (LinkFileVersion == version)
        {
            return; // nothing changed
        }

        DownloadManager4Pics.Instance.ask_for_affiliate_link_file(get_base_url() + AFFILIATE_LINK_FILE, link_file_downloaded);
    }

    protected void link_file_downloaded(string link_json)
    {
        // empty or file previously downloaded
        if (string.IsNullOrEmpty(link_json))
        {
            return;
        }

        // Parsing into an empty dictionary keeps the new file's links from being mixed with the
        // old ones.
        Dictionary<string, string> backup_links = m_song_links;
        m_song_links = new Dictionary<string, string>();

        // Only on success is the still-encrypted text written to persistentDataPath, where
        // load_affiliate_file reads it on the next launch.
        if (!parse_link_file(link_json, true))
        {
            m_song_links = backup_links; // roll back to the previous links version
            return;
        }

        // save the new file to app data folder
        File.WriteAllText(Application.persistentDataPath + "/" + AFFILIATE_LINK_FILE, link_json);
    }
}
