/*
 * Three callback interfaces. A parent implements one to receive a SelectButton press, or an
 * InputNumber or InputVector along with its new value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.UnityUI
{
	public interface IParentButton
	{
		void OnButtonDown(SelectButton obj);
	}

	public interface IParentInputNumber
	{
		void OnValueChanged(InputNumber obj, float value);
	}

	public interface IParentInputVector
	{
		void OnValueChanged(InputVector obj, Vector3 value);
	}
}
