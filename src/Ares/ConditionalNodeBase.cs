/*
 * Lets a condition node feed its answer into bool ports. Subclasses compute GetResolvedCondition.
 * GetBool returns that answer only when asked for the "result" output, which can link to many
 * inputs; any other field name gives false.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares
{
	public abstract class ConditionalNodeBase : ActionNodeBase, IActionNodeBool
	{
		[SerializeField]
		[Output(backingValue = ShowBackingValue.Never, typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Multiple)]
		private PortBool result = new PortBool();

		protected abstract bool GetResolvedCondition(ActionNodeMethodParameters methodParams);

		public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
		{
			if (portName == "result")
			{
				return GetResolvedCondition(methodParams);
			}
			return false;
		}
	}
}
