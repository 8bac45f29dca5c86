namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// A client's input state and the simulation frame it belongs to. Invalid stands for "none
    /// known".
    /// </summary>
    public sealed class InputStateAtFrame
    {
        public static readonly InputStateAtFrame Invalid = new InputStateAtFrame();

        public readonly int frame;
        public readonly InputState inputState;
        public readonly bool isValid;

        private InputStateAtFrame()
        {
            frame = -1;
            inputState = null;
            isValid = false;
        }

        public InputStateAtFrame(int setFrame, InputState setInputState)
        {
            frame = setFrame;
            inputState = setInputState;
            isValid = true;
        }
    }
}
