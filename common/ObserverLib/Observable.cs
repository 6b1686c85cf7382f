namespace ObserverLib
{
    public delegate void ProcessMessageHandler(ProcessMessage message);

    /// <summary>
    /// Base of jobs that report their progress to the handlers of MessageReceived.
    /// </summary>
    public abstract class Observable
    {
        public event ProcessMessageHandler MessageReceived;

        protected void notifyAll(ProcessMessage message)
        {
            ProcessMessageHandler handler = MessageReceived;
            if (handler != null)
            {
                handler(message);
            }
        }
    }
}
