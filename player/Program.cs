// The start: does the engine player's part (scene table, frame loop, touch device). Filled in by issue "The start".
public static class Program {
	public static int Main(string[] args){
		return 0;
	}
}
