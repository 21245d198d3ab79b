/*
 * Server record of one pinned conversation. Its chat_id is matched against Conversation.id when
 * the list is sorted, and type is stored as received.
 */
namespace DalviTra
{
    public class OpConversation : BaseModel
    {
        private string _chat_id;
        public string chat_id
        {
            get { return _chat_id; }
            set
            {
                _chat_id = value;
                RaisePropertyChanged("chat_id");
            }
        }
        private int _type;
        public int type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("type");
            }
        }
    }
}
