/// <summary>
/// Stores an index and builds a label from a MessageTable.vu string followed by that index.
/// </summary>
internal sealed class LabelBuilder
{
        private int index;
        private string label = string.Empty;

        public LabelBuilder(int index)
        {
                this.index = index;
                label = MessageTable.vu(-265485392) + this.index.ToString();
        }
}
