namespace telvelio
{
    /// <summary>
    /// An event handed to list cells so they update a shown item in place.
    /// </summary>
    interface IUpdateEvent
    {
    }
}
