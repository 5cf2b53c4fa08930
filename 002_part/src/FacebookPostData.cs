using System;

/// <summary>
/// One feed post: the message, the link's name and description, the link and its picture.
/// </summary>
public class FacebookPostData
{
	public string Message { get; private set; }
	public string Name { get; private set; }
	public string Description { get; private set; }
	public Uri Link { get; private set; }
	public Uri Picture { get; private set; }

	public FacebookPostData(string message, string name, string description, Uri link, Uri picture)
	{
		Message = message;
		Name = name;
		Description = description;
		Link = link;
		Picture = picture;
	}
}
