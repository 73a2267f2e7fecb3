// NGUIWindowBase lives in namespace NGUIBase (appNetwork names it NGUIBase.NGUIWindowBase); every
// other file names it plainly.
global using NGUIBase;
