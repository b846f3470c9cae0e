/*
 * Keeps quotes and settings in a SQLite file under the application's Data folder. Each public call
 * opens its own connection through Open, which first copies an older database in if no local one
 * exists. The first Open in a process then checks the table shapes and either creates them or
 * backs up, renames and rebuilds the mismatched ones. Settings are key/value rows, and each quote
 * is one JSON row keyed by its number. Saves of new quotes and all deletes depend on the license
 * status.
 */
using Microsoft.Data.Sqlite;
namespace SelnoVel
{
internal static class Store
{
    public static readonly string Folder=AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    public static readonly string DataFolder=Path.Combine(Folder,"Data");
    public static readonly string Db=Path.Combine(DataFolder,"teklif.db");
    public static readonly string FirmFolder=Path.Combine(DataFolder,"Firma");
    /// <summary>
    /// Set only after the schema check succeeds, so a failed check runs again on the next Open;
    /// read and written under sync.
    /// </summary>
    static bool initialized=false;
    static readonly object sync=new();
    /// <summary>
    /// Copies files from a Firma folder beside the executable into Data/Firma without overwriting
    /// existing files; a failed copy is logged and the loop continues.
    /// </summary>
    public static void EnsureFirmFiles(){
        Directory.CreateDirectory(FirmFolder);
        var oldFolder=Path.Combine(Folder,"Firma");
        if(!Directory.Exists(oldFolder))return;
        foreach(var file in Directory.GetFiles(oldFolder)){
            var dest=Path.Combine(FirmFolder,Path.GetFileName(file));
            if(!File.Exists(dest)){try{File.Copy(file,dest,false);}catch(Exception ex){StartupLog.Write("Logo migration: "+ex.Message);}}
        }
    }
    /// <summary>
    /// Uses the stored path if it exists, otherwise the same file name inside FirmFolder (for
    /// example "D:\x\logo.png" becomes Data\Firma\logo.png), otherwise returns the value unchanged;
    /// blank input gives "".
    /// </summary>
    public static string ResolveLogo(string value){
        if(string.IsNullOrWhiteSpace(value))return"";
        if(File.Exists(value))return value;
        var fileName=Path.GetFileName(value);
        var inData=Path.Combine(FirmFolder,fileName);
        if(File.Exists(inData))return inData;
        return value;
    }
    /// <summary>
    /// A missing table gives an empty set, which Initialize treats as absent rather than malformed;
    /// names compare case-insensitively.
    /// </summary>
    static HashSet<string> Columns(SqliteConnection c,string table){using var cmd=c.CreateCommand();cmd.CommandText="PRAGMA table_info(\""+table+"\")";using var r=cmd.ExecuteReader();var result=new HashSet<string>(StringComparer.OrdinalIgnoreCase);while(r.Read())result.Add(r.GetString(1));return result;}
    static void Execute(SqliteConnection c,string sql){using var cmd=c.CreateCommand();cmd.CommandText=sql;cmd.ExecuteNonQuery();}
    static void Initialize(SqliteConnection c){lock(sync){
        if(initialized)return;
        var quoteCols=Columns(c,"quotes");var settingsCols=Columns(c,"settings");
        // A table counts as bad only when it exists but lacks one of its two required columns.
        bool quoteBad=quoteCols.Count>0&&(!quoteCols.Contains("number")||!quoteCols.Contains("payload"));
        bool settingsBad=settingsCols.Count>0&&(!settingsCols.Contains("k")||!settingsCols.Contains("v"));
        if(quoteBad||settingsBad){
            // The copy is taken before any change so the prior file stays recoverable; the
            // millisecond stamp keeps backups made in the same second apart.
            var backup=Path.Combine(DataFolder,"teklif_schema_oncesi_"+DateTime.Now.ToString("yyyyMMdd_HHmmss_fff")+".db");
            var csb=new SqliteConnectionStringBuilder{DataSource=backup};
            using(var dst=new SqliteConnection(csb.ToString())){dst.Open();c.BackupDatabase(dst);}
            StartupLog.Write("DB schema backup: "+backup);
            // Takes the write lock up front, so the renames and creates either all commit or all
            // roll back.
            Execute(c,"BEGIN IMMEDIATE");
            try{
                if(quoteBad)Execute(c,"ALTER TABLE quotes RENAME TO quotes_legacy");
                if(settingsBad)Execute(c,"ALTER TABLE settings RENAME TO settings_legacy");
                Execute(c,"CREATE TABLE IF NOT EXISTS quotes(number TEXT PRIMARY KEY,payload TEXT NOT NULL)");
                Execute(c,"CREATE TABLE IF NOT EXISTS settings(k TEXT PRIMARY KEY,v TEXT NOT NULL)");
                // Only legacy settings with key/value columns are carried over, and OR IGNORE
                // keeps the first row per key; old quotes stay in quotes_legacy.
                if(settingsBad){var legacySettings=Columns(c,"settings_legacy");if(legacySettings.Contains("key")&&legacySettings.Contains("value"))Execute(c,"INSERT OR IGNORE INTO settings(k,v) SELECT key,value FROM settings_legacy");}
                Execute(c,"COMMIT");
                StartupLog.Write("Legacy tables preserved; new schema initialized; legacy quotes not imported");
            }catch{Execute(c,"ROLLBACK");throw;}
        }else{
            Execute(c,"CREATE TABLE IF NOT EXISTS quotes(number TEXT PRIMARY KEY,payload TEXT NOT NULL)");
            Execute(c,"CREATE TABLE IF NOT EXISTS settings(k TEXT PRIMARY KEY,v TEXT NOT NULL)");
        }
        initialized=true;
    }}
    /// <summary>
    /// Runs only when no local database exists; the older file is opened read-only and copied into
    /// Db with the SQLite backup API.
    /// </summary>
    static void MigrateLegacyIfNeeded(){
        if(File.Exists(Db))return;
        var oldDb=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"RALRANOR","TeklifPro","teklif.db");
        if(!File.Exists(oldDb))return;
        var src=new SqliteConnectionStringBuilder{DataSource=oldDb,Mode=SqliteOpenMode.ReadOnly};
        using var from=new SqliteConnection(src.ToString());from.Open();
        var dst=new SqliteConnectionStringBuilder{DataSource=Db};
        using var to=new SqliteConnection(dst.ToString());to.Open();
        from.BackupDatabase(to);
        StartupLog.Write("Legacy database copied safely from "+oldDb);
    }
    /// <summary>
    /// The caller owns and must dispose the returned connection; if opening or the schema check
    /// fails it is disposed before the exception propagates.
    /// </summary>
    public static SqliteConnection Open(){
        Directory.CreateDirectory(DataFolder);
        MigrateLegacyIfNeeded();
        var csb=new SqliteConnectionStringBuilder{DataSource=Db};
        var c=new SqliteConnection(csb.ToString());
        try{c.Open();Initialize(c);return c;}
        catch{c.Dispose();throw;}
    }
    /// <summary>
    /// A missing key returns "".
    /// </summary>
    public static string Get(string key){using var c=Open();using var cmd=c.CreateCommand();cmd.CommandText="SELECT v FROM settings WHERE k=$k";cmd.Parameters.AddWithValue("$k",key);return cmd.ExecuteScalar()?.ToString()??"";}
    public static void Set(string key,string value){using var c=Open();using var cmd=c.CreateCommand();cmd.CommandText="INSERT INTO settings(k,v) VALUES($k,$v) ON CONFLICT(k) DO UPDATE SET v=excluded.v";cmd.Parameters.AddWithValue("$k",key);cmd.Parameters.AddWithValue("$v",value);cmd.ExecuteNonQuery();}

    /// <summary>
    /// Takes the highest numeric suffix under this year's prefix and adds one, so suffixes 00003
    /// and 00012 give 00013; non-numeric suffixes are skipped and an empty table gives 00001.
    /// </summary>
    public static string NextNumber(){
        using var c=Open();
        using var cmd=c.CreateCommand();
        cmd.CommandText="SELECT number FROM quotes WHERE number LIKE $prefix";
        var prefix=$"TKF-{DateTime.Today:yyyy}-";
        cmd.Parameters.AddWithValue("$prefix",prefix+"%");
        using var r=cmd.ExecuteReader();
        int max=0;
        while(r.Read()){
            var no=r.GetString(0);
            if(no.StartsWith(prefix)&&int.TryParse(no.Substring(prefix.Length),out var n))max=Math.Max(max,n);
        }
        return prefix+(max+1).ToString("00000");
    }

    /// <summary>
    /// The limit check, counter update and quote write share one transaction, so they commit
    /// together or not at all. When unlicensed, overwriting an existing number is allowed, but a
    /// new one is counted against the larger of the row count and demo_created_count. For example,
    /// 4 rows and a counter of 3 give 4, so the save passes and the counter becomes 5; the next new
    /// quote then throws.
    /// </summary>
    public static void Save(Quote q){
        using var c=Open();using var tr=c.BeginTransaction();
        if(LicenseManager.Status()!="Aktif"){
            // COUNT(*) comes back as long; Convert covers any other numeric type.
            using var exists=c.CreateCommand();exists.Transaction=tr;exists.CommandText="SELECT COUNT(*) FROM quotes WHERE number=$n";exists.Parameters.AddWithValue("$n",q.Number);var exv=exists.ExecuteScalar();long exCount=exv is long e0?e0:Convert.ToInt64(exv);
            if(exCount<=0){using var cnt=c.CreateCommand();cnt.Transaction=tr;cnt.CommandText="SELECT COUNT(*) FROM quotes";var countv=cnt.ExecuteScalar();long count=countv is long count0?count0:Convert.ToInt64(countv);using var lim=c.CreateCommand();lim.Transaction=tr;lim.CommandText="SELECT v FROM settings WHERE k='demo_created_count'";long counter=long.TryParse(lim.ExecuteScalar()?.ToString(),out var ct)?ct:0;long effectiveCount=Math.Max(count,counter);if(effectiveCount>=5)throw new InvalidOperationException("DEMO sınırı doldu. En fazla 5 teklif kaydedebilirsiniz. Devam etmek için lisans yükleyin.");using var up=c.CreateCommand();up.Transaction=tr;up.CommandText="INSERT INTO settings(k,v) VALUES('demo_created_count',$v) ON CONFLICT(k) DO UPDATE SET v=excluded.v";up.Parameters.AddWithValue("$v",(effectiveCount+1).ToString());up.ExecuteNonQuery();}
        }
        // Upsert, so saving an existing number replaces its payload.
        using var cmd=c.CreateCommand();cmd.Transaction=tr;cmd.CommandText="INSERT INTO quotes(number,payload) VALUES($n,$p) ON CONFLICT(number) DO UPDATE SET payload=excluded.payload";cmd.Parameters.AddWithValue("$n",q.Number);cmd.Parameters.AddWithValue("$p",JsonSerializer.Serialize(q));cmd.ExecuteNonQuery();tr.Commit();
    }
    /// <summary>
    /// Refused outright when unlicensed; returns true only when exactly one row was removed.
    /// </summary>
    public static bool Delete(string number){if(LicenseManager.Status()!="Aktif")throw new InvalidOperationException("DEMO sürümünde teklif silinemez.");using var c=Open();using var cmd=c.CreateCommand();cmd.CommandText="DELETE FROM quotes WHERE number=$n";cmd.Parameters.AddWithValue("$n",number);return cmd.ExecuteNonQuery()==1;}
    /// <summary>
    /// Sorted by number as text, newest first; rows that fail to deserialize or give null are
    /// silently dropped.
    /// </summary>
    public static List<Quote> All(){using var c=Open();using var cmd=c.CreateCommand();cmd.CommandText="SELECT payload FROM quotes ORDER BY number DESC";using var r=cmd.ExecuteReader();var list=new List<Quote>();while(r.Read())try{var q=JsonSerializer.Deserialize<Quote>(r.GetString(0));if(q!=null)list.Add(q);}catch{}return list;}
}
}
