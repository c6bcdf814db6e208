//hold level count and stats for it.

public class Stats
{
    public static int level = 0;
    
    /// <summary>
    /// Both arrays hold eight entries, so any index into them must stay below 8.
    /// </summary>
    public static int[] players = { 3, 3, 4, 4, 4, 5, 4, 3 };
    public static int[] enemies = { 3, 4, 5, 6, 7, 8, 8, 8 };
    
    //player stats
    public static int playerMove = 2;
    public static int playerAccuracy = 1;
    public static int playerHealth = 3;

    //enemy stats
    public static int enemyMove = 2;
    public static int enemyAccuracy = 1;
    public static int enemyHealth = 3;
}
