using UnityEngine;

namespace LeftRight
{
	/// <summary>
	/// MonoBehaviour-based singleton; T is expected to be the derived component type itself.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : Component
	{
		protected static T _instance;

		public static T Instance
		{
			get
			{
				// The instance is created lazily: first an existing component in the scene is
				// used, and failing that a new GameObject is made to hold one.
				if (_instance == null)
				{
					_instance = FindObjectOfType<T>();
					if (_instance == null)
					{
						GameObject go = new GameObject();
						_instance = (T)go.AddComponent<T>();
					}
				}
				
				return _instance;
			}
		}
		
		public static bool IsExist()
		{
			if(_instance != null)
			{
				return true;
			}
			return false;
		}
		
		protected virtual void Awake()
		{
			// A second instance destroys its whole GameObject, including every other component on
			// it. Instance may already have found this one, read before its Awake.
			if (_instance != null && _instance != this)
			{
				Destroy(this.gameObject);
				Debug.Log("Aleady Exist Singleton Component! => " + this.gameObject.name + " ( " + this.GetType().Name + " ) ");
			}
			else
			{
				if (this is T)
				{
					_instance = this as T;
				}
			}
		}
		
	}

}
