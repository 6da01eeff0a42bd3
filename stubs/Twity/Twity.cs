// Stand-in for Twity (Twitter client for Unity). Twitter's sign-in and posting service can't be
// had here, so this plays it in memory: GenerateRequestToken hands out a request token and the PIN
// address (authorizeURL), GenerateAccessToken takes the PIN and hands out an access token, and Post
// serves "media/upload" and "statuses/update", keeping each tweet with its images (PostedTweets) and logging it to the
// console, as the service's timeline would show it.
// Replies are JSON in the service's shapes; failures carry {"errors":[{"code":..,"message":..}]}.
// The methods are coroutines: the reply comes one frame after they start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace Twity
{
	public delegate void TwitterCallback(bool success, string response);
	public delegate void RequestTokenCallback(bool success);
	public delegate void AccessTokenCallback(bool success);

	public static class Oauth
	{
		public static string consumerKey;
		public static string consumerSecret;
		public static string accessToken;
		public static string accessTokenSecret;
		internal static string requestToken;

		public static string authorizeURL => "https://api.twitter.com/oauth/authorize?oauth_token=" + requestToken;
	}

	public sealed class Tweet
	{
		public long Id { get; internal set; }
		public string Status { get; internal set; }
		public IReadOnlyList<byte[]> Media { get; internal set; }
	}

	public static class Client
	{
		static readonly List<Tweet> tweets = new List<Tweet>();
		static readonly Dictionary<long, byte[]> uploaded = new Dictionary<long, byte[]>();
		static long lastId;

		/// <summary>Tweets posted so far, in order.</summary>
		public static IReadOnlyList<Tweet> PostedTweets => tweets;

		public static IEnumerator GenerateRequestToken(RequestTokenCallback callback)
		{
			yield return null;
			var ok = !string.IsNullOrEmpty(Oauth.consumerKey) && !string.IsNullOrEmpty(Oauth.consumerSecret);
			Oauth.requestToken = ok ? NewToken() : null;
			callback(ok);
		}

		public static IEnumerator GenerateAccessToken(string pin, AccessTokenCallback callback)
		{
			yield return null;
			// The PIN shown at the authorize address is a string of digits.
			var ok = Oauth.requestToken != null && !string.IsNullOrEmpty(pin) && pin.All(char.IsAsciiDigit);
			if (ok)
			{
				Oauth.accessToken = NewToken();
				Oauth.accessTokenSecret = NewToken();
				Oauth.requestToken = null;
			}
			callback(ok);
		}

		public static IEnumerator Post(string APIPath, Dictionary<string, string> APIParams, TwitterCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty(Oauth.consumerKey) || string.IsNullOrEmpty(Oauth.accessToken) || string.IsNullOrEmpty(Oauth.accessTokenSecret))
			{
				callback(false, Error(89, "Invalid or expired token."));
				yield break;
			}
			switch (APIPath)
			{
				case "media/upload":
					byte[] data = null;
					if (APIParams.TryGetValue("media_data", out var base64))
					{
						try { data = Convert.FromBase64String(base64); } catch (FormatException) { }
					}
					if (data == null || data.Length == 0)
					{
						callback(false, Error(38, "media_data parameter is missing or invalid."));
						yield break;
					}
					var mediaId = ++lastId;
					uploaded[mediaId] = data;
					callback(true, JsonSerializer.Serialize(new { media_id = mediaId, media_id_string = mediaId.ToString(), size = data.Length }));
					break;
				case "statuses/update":
					if (!APIParams.TryGetValue("status", out var status) || status == null)
					{
						callback(false, Error(38, "status parameter is missing."));
						yield break;
					}
					var media = new List<byte[]>();
					if (APIParams.TryGetValue("media_ids", out var ids) && !string.IsNullOrEmpty(ids))
					{
						foreach (var id in ids.Split(','))
						{
							if (!long.TryParse(id.Trim(), out var n) || !uploaded.Remove(n, out var image))
							{
								callback(false, Error(324, "The validation of media ids failed."));
								yield break;
							}
							media.Add(image);
						}
					}
					var tweet = new Tweet { Id = ++lastId, Status = status, Media = media };
					tweets.Add(tweet);
					Console.WriteLine($"Twity: tweet {tweet.Id} \"{status}\" with {media.Count} image(s) of {string.Join(", ", media.Select(m => m.Length))} bytes");
					callback(true, JsonSerializer.Serialize(new { id = tweet.Id, id_str = tweet.Id.ToString(), text = status }));
					break;
				default:
					callback(false, Error(34, "Sorry, that page does not exist."));
					break;
			}
		}

		static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

		static string Error(int code, string message) => JsonSerializer.Serialize(new { errors = new[] { new { code, message } } });
	}
}

namespace Twity.DataModels.Core
{
	[Serializable]
	public class UploadMedia
	{
		public long media_id;
	}
}
