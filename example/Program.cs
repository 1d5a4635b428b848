// Does Unity's part for the game: builds its scenes, runs the frames, feeds taps and clicks.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
