/*
 * Defines the handler signature taking a sender and a KnowledgeReady argument.
 */
namespace OblaTo.Dalnezo
{
    public delegate void gvKnEventHandler(object sender, KnowledgeReady e);
}
