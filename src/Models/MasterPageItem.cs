namespace Dormeto.Models
{
    using System;

    /// <summary>
    /// Menu entry: its title and the page it opens.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public Type TargetType { get; set; }
    }
}
