using System.Threading.Channels;

/// <summary>
/// Result codes sent to clients; the values are on the wire and must not change.
/// </summary>
public enum Error
{
    RuntimeException = -1,
    None = 0,
    Success = 200,
    NotFound = 404,
    Unknown = 500,
    
    ErrorData = 501,
    
    NullSession = 502,
    
    Crypto = 800,
    NoData = 900,
    NoGold = 901
}

/// <summary>
/// Protocol ids are grouped by hundreds per feature area; client and server must agree on these
/// numbers.
/// </summary>
public enum Protocol
{
    Test = 0,
    AddUser = 1, // 새로운 계정 만들기 
    
    Downlode = 100,
    Login = 101,
    Synchronization = 102, // 정보 동기화 
    
    EquipChange = 200, // 장비 교체 
    DeckChange = 201, // 덱 교체 
    NicknameChange = 202, // 닉네임 수정 
    
    OpenMail = 210, // 우편 열기
    GetMail = 211, // 우편 받기
    
    BuyShopItem = 300, // 상점 아이템 구매
    BuyShopGacha = 301, // 상점 가챠 구매
    UseItem = 302,
    BuyItem = 303,
    
    UpdateStory = 400, // 스토리 업데이트
}
