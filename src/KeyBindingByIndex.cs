/*
 * Immutable pair of a game input name and a binding index, printed as name-index, for example
 * Ability1-0.
 */
namespace LansaLix
{
	public sealed class KeyBindingByIndex
	{
		public readonly GameInputName inputName;

		public readonly int bindingIndex;

		public KeyBindingByIndex(GameInputName setInputName, int setBindingIndex)
		{
			inputName = setInputName;
			bindingIndex = setBindingIndex;
		}

		public override string ToString()
		{
			return $"{inputName}-{bindingIndex}";
		}
	}
}
