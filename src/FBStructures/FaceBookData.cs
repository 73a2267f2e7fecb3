/*
 * Plain field-only classes that model nested response records: lists wrap their items in an array
 * field named data, and a user carries an id, a name and a nested picture whose data holds the
 * image URL.
 */
namespace FBStructures
{
    //Test User
    public class TestUserData
    {
        /// <summary>
        /// Test-user list; each entry pairs an id with a login URL, an access token and an optional
        /// user record.
        /// </summary>
        public TestUser[] data = null;
    }

    public class TestUser
    {
        public string id = null;
        public string login_url = null;
        public string access_token = null;
        public User user = null;
    }

    public class FriendData
    {
        public UserData friends = null;
        public string id = null;
    }

    public class UserData
    {
        public User[] data = null;
    }

    public class User
    {
        public string id = null;
        public string name = null;
        /// <summary>
        /// FBUserIcon reads the image address through the chain picture.data.url.
        /// </summary>
        public PictureData picture = null;
        // set score after getting score from Facebook
        public int Score = 0;
    }

    // get pictures from FB
    public class PictureData
    {
        public Picture data = null;
    }

    public class Picture
    {
        public bool is_silhouette = false;
        public string url = null;
    }

    public class ScoreData
    {
        public Score[] data = null;
    }

    public class Score
    {
        public ScoreAppli application = null;
        /// <summary>
        /// Score value for one user in one application, as listed under ScoreData.data.
        /// </summary>
        public int score = 0;
        public ScoreUser user = null;
    }

    public class ScoreAppli
    {
        public string id = null;
        public string name = null;
    }

    public class ScoreUser
    {
        public string id = null;
        public string name = null;
    }

    public class AppRequestResult
    {
        public string request = null;
        /// <summary>
        /// Ids of the recipients of one request.
        /// </summary>
        public string[] to = null;
    }
}
