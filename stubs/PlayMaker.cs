// Stand-in for PlayMaker (HutongGames.PlayMaker and PlayMakerFSM), the host that runs the actions:
// the action base and the variables, global variables, the FSM component and the attributes that
// the actions use. The host part calls Reset, OnEnter and OnUpdate as a state does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		public bool Finished { get; private set; }

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public void Finish()
		{
			Finished = true;
		}
	}

	public abstract class NamedVariable
	{
		// A field set to "None" in the inspector.
		public bool IsNone { get; set; }
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
	}

	public class FsmVariables
	{
		private readonly Dictionary<string, FsmGameObject> gameObjects = new Dictionary<string, FsmGameObject>();

		public static FsmVariables GlobalVariables { get; } = new FsmVariables();

		public FsmGameObject GetFsmGameObject(string name)
		{
			FsmGameObject variable;
			if (!gameObjects.TryGetValue(name, out variable))
			{
				variable = new FsmGameObject();
				gameObjects[name] = variable;
			}
			return variable;
		}
	}

	public enum UIHint
	{
		Variable,
		FsmString,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category)
		{
		}
	}

	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RequiredFieldAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint)
		{
		}
	}
}

public class PlayMakerFSM : MonoBehaviour
{
	public string FsmName { get; set; }

	public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName)
	{
		foreach (Component component in go.components)
		{
			PlayMakerFSM fsm = component as PlayMakerFSM;
			if (fsm != null && fsm.FsmName == fsmName)
			{
				return fsm;
			}
		}
		return null;
	}

	public void SendEvent(string eventName)
	{
		Debug.Log("FSM " + FsmName + " on " + name + ": event " + eventName);
	}
}
