// The client reads the replay-aware clocks as UnityTime.Time and SystemTime.DateTime from every namespace.
global using UnityTime = LansaLix.ReplaySystem.UnityTime;
global using SystemTime = LansaLix.ReplaySystem.SystemTime;
