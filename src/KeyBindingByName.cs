/*
 * Immutable pair of a game input name and a binding name, printed as name-binding, for example
 * MoveInDir-up, or Ability1- for an empty name.
 */
namespace LansaLix
{
	public sealed class KeyBindingByName
	{
		public readonly GameInputName inputName;

		public readonly string bindingName;

		public KeyBindingByName(GameInputName setInputName, string setBindingName)
		{
			inputName = setInputName;
			bindingName = setBindingName;
		}

		public override string ToString()
		{
			return $"{inputName}-{bindingName}";
		}
	}
}
