namespace MiveRix.Embedded.Decoding
{
    public partial class IqImageComponent
    {
        /// <summary>
        /// Hands the decoder's image event on to this component's subscribers.
        /// </summary>
        private void oDecodeAssembly_IqImageEvent(object sender, DecodeAssembly.IqImageEventArgs e)
        {
            OnIqImageEvent(e);
        }
    }
}
