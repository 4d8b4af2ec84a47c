/*
 * Messenger message whose value is a CommandParamData, plus an optional extra Parameter defaulting
 * to null.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace SolraBex;

public sealed class ViewActionMessage : ValueChangedMessage<CommandParamData>
{
    public object Parameter { get; }
    public ViewActionMessage(CommandParamData action, object parameter = null)
        : base(action)
    {
        Parameter = parameter;
    }
}
