// Stand-in for Unity's world, audio, rendering, UI, scene and web request types (not Unity):
// flat ground at height 0, no rendering, no sound output; sounds that start are logged by name.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Here isPlaying stays true until Stop, unlike Unity, where it turns false once a
		/// non-looping clip has finished.
		/// </summary>
		public void Play() { isPlaying = true; Debug.Log("Sound: " + clip?.name); }
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip clip, float volumeScale) => Debug.Log("Sound: " + clip?.name);
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Debug.Log("Sound: " + clip?.name + " at " + position);
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightShadows shadows;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Render does nothing in this stub, unlike Unity, where it draws the camera's view into
		/// its target.
		/// </summary>
		public void Render() { }
	}

	public class Terrain : Behaviour
	{
		/// <summary>
		/// Every position samples as height 0 in this stub, unlike Unity, which returns the
		/// terrain's height beneath the point.
		/// </summary>
		public float SampleHeight(Vector3 worldPosition) => 0f;
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public static class Physics
	{
		/// <summary>Hits the flat ground at height 0 when the ray reaches it.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			hit = default;
			var d = direction.normalized;
			if (d.y >= 0f || origin.y / -d.y > maxDistance) return false;
			hit.point = origin + d * (origin.y / -d.y);
			return true;
		}
	}

	public class LineRenderer : Behaviour
	{
		Vector3[] positions = new Vector3[0];
		public bool useWorldSpace;
		public Color startColor, endColor;

		public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
		public void SetPositions(Vector3[] values) => Array.Copy(values, positions, Math.Min(values.Length, positions.Length));
		public int GetPositions(Vector3[] values)
		{
			var n = Math.Min(values.Length, positions.Length);
			Array.Copy(positions, values, n);
			return n;
		}
	}

	public class TextMesh : Component
	{
		public string text;
		public Color color;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = new Color(1f, 1f, 1f);
	}

	public class Text : Graphic
	{
		string value = string.Empty;
		public string text { get => value; set => this.value = value ?? string.Empty; }
	}

	public class Image : Graphic
	{
		public float fillAmount = 1f;
		public Sprite sprite;
	}

	public class RawImage : Graphic { }

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable { }

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class InputField : Selectable
	{
		public string text = string.Empty;
		public bool readOnly;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads the scene at the end of the frame.</summary>
		public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
	}
}

namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		internal byte[] data;
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public class DownloadHandler
	{
		internal byte[] data = new byte[0];
		public string text => Encoding.UTF8.GetString(data);
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	/// <summary>Sends real HTTP through System.Net.Http; the result is read once the operation is done.</summary>
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly string url, method;
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		public UploadHandler uploadHandler;
		public DownloadHandler downloadHandler;
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		public string error { get; private set; }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			Task.Run(async () =>
			{
				try
				{
					var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = new ByteArrayContent(uploadHandler?.data ?? new byte[0]) };
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					var response = await http.SendAsync(request);
					var body = await response.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null) downloadHandler.data = body;
					if (!response.IsSuccessStatusCode)
					{
						isHttpError = true;
						error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					isNetworkError = true;
					error = "Cannot connect to destination host: " + e.Message;
				}
				op.isDone = true;
			});
			return op;
		}

		/// <summary>
		/// Dispose releases nothing in this stub, unlike Unity, where it frees the request's native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}
}
