namespace ObserverLib
{
    /// <summary>
    /// A progress report: the data just handled, a text, the sender and the percentage done.
    /// </summary>
    public class ProcessMessage
    {
        public ProcessMessage(object data, string message, object sender, double percent)
        {
            Data = data;
            Message = message;
            Sender = sender;
            Percent = percent;
        }

        public object Data { get; private set; }

        public string Message { get; private set; }

        public object Sender { get; private set; }

        public double Percent { get; private set; }
    }
}
