/*
 * Enums for shop purchase currency, item kind and reward item kind, numbered from 1.
 */
namespace Server.SQL.Excel;

public enum eBuyType
{
    gold=1,
    cash=2,
    money=3
}

public enum eItemType
{
    exp = 1,
    package = 2, 
    random = 3,
    buf = 4,
    use = 5
}

public enum eRewardItemType
{
    gold=1, 
    freecash=2, 
    paycash=3, 
    character=4, 
    equipment=5, 
    consumable=6, 
    etc=7,
}
