/*
 * Flattens one request, given as a Hashtable, into string fields, copying a value only when its
 * key exists and holds a string; a missing value or one of another type leaves the field empty.
 * Sender id and name come from the nested "from" table, and the app id comes from the nested
 * "application" table.
 */
using UnityEngine;
using System.Collections;

public class FacebookReceivedRequest
{	
	public string request_id = string.Empty;
	public string message = string.Empty;
	public string creation_time = string.Empty;
	public string facebook_request_type = string.Empty;
	public string message_data = string.Empty;
	
	public string sender_id = string.Empty;
	public string sender_name = string.Empty;
	public string from_app_id = string.Empty;
	
	/// <summary>
	/// A null or non-Hashtable argument returns early, leaving every field as an empty string.
	/// </summary>
	public FacebookReceivedRequest( object request_data )
	{
		Hashtable request_info = request_data as Hashtable;
		if (request_info == null)
		{
			return;
		}
		
		if ( request_info.ContainsKey("id") && request_info["id"] is string )
		{
			request_id = request_info["id"] as string;
		}
		if ( request_info.ContainsKey("message") && request_info["message"] is string )
		{
			message = request_info["message"] as string;
		}
		if ( request_info.ContainsKey("created_time") && request_info["created_time"] is string )
		{
			creation_time = request_info["created_time"] as string;
		}
		if ( request_info.ContainsKey("type") && request_info["type"] is string )
		{
			facebook_request_type = request_info["type"] as string;
		}
		if ( request_info.ContainsKey("data") && request_info["data"] is string )
		{
			message_data = request_info["data"] as string;
		}
		
		// The nested value must itself be a Hashtable; otherwise the sender fields stay empty.
		if ( request_info.ContainsKey("from") && request_info["from"] is Hashtable )
		{
			Hashtable from_hash = request_info["from"] as Hashtable;
			
			if ( from_hash.ContainsKey("id") && from_hash["id"] is string )
			{
				sender_id = from_hash["id"] as string;
			}
			if ( from_hash.ContainsKey("name") && from_hash["name"] is string )
			{
				sender_name = from_hash["name"] as string;
			}
		}
		
		if ( request_info.ContainsKey("application") && request_info["application"] is Hashtable )
		{
			Hashtable application_hash = request_info["application"] as Hashtable;
			
			if ( application_hash.ContainsKey("id") && application_hash["id"] is string )
			{
				from_app_id = application_hash["id"] as string;
			}
		}
	}
}
