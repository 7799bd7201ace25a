// Stand-in for Unity's UnityEngine.SocialPlatforms interfaces (user profiles and scores) and for
// UnityEngine.SocialPlatforms.Impl, whose plain UserProfile/LocalUser classes the EasyMobile
// sign-in stand-in hands out as GameServices.LocalUser.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    /// <summary>
    /// ILocalUser is empty in this stub; Unity's declares Authenticate, LoadFriends, friends,
    /// authenticated and underage.
    /// </summary>
    public interface ILocalUser : IUserProfile
    {
    }

    public interface IScore
    {
        long value { get; set; }
        string userID { get; }
        int rank { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        private readonly string m_UserName;
        private readonly string m_ID;
        private Texture2D m_Image;

        public UserProfile(string name, string id, Texture2D image)
        {
            m_UserName = name;
            m_ID = id;
            m_Image = image;
        }

        public string userName
        {
            get { return m_UserName; }
        }

        public string id
        {
            get { return m_ID; }
        }

        public Texture2D image
        {
            get { return m_Image; }
        }

        public override string ToString()
        {
            return m_ID + " - " + m_UserName;
        }
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public LocalUser(string name, string id, Texture2D image)
            : base(name, id, image)
        {
        }
    }
}
