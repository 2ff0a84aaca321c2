/*
 * Plain data record with settable Id, Text and Description strings, all null until assigned.
 */
namespace WindZero.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
