/*
 * Plain records for a quote and its line items; Store serializes a whole Quote as one JSON
 * payload.
 */
namespace SelnoVel
{
    internal record Item(string Name,decimal Qty,decimal Cost,decimal Price);
    internal record Quote(string Number,string Customer,string Contact,string Phone,string Email,string Date,string Valid,string Status,string Notes,List<Item> Items,string Firm,string Address,string Bank,string Holder,string Iban,string Logo);
}
