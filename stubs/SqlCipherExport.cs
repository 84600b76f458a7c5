// Stand-in for SQLCipher's built-in SQL function sqlcipher_export(name), which the legacy import
// calls and no SQLite build served here has: it copies the tables, their rows and their indexes of
// `main` into the attached database `name`. It is registered with sqlite3_auto_extension in the
// SQLite build that the back end loads (SQLite3MC), so every connection opened after this module is
// first used has it, as if the engine had it built in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Duplicati.Library
{
    internal static unsafe class SqlCipherExport
    {
        private const string Library = "sqlite3mc";
        private const int SQLITE_UTF8 = 1;

#pragma warning disable CA2255 // registers the function before the back end opens a connection
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
            => sqlite3_auto_extension((delegate* unmanaged<IntPtr, IntPtr, IntPtr, int>)&Init);

        [UnmanagedCallersOnly]
        private static int Init(IntPtr db, IntPtr errorMessage, IntPtr api)
            => sqlite3_create_function_v2(db, "sqlcipher_export", 1, SQLITE_UTF8, IntPtr.Zero, &Export, null, null, null);

        [UnmanagedCallersOnly]
        private static void Export(IntPtr context, int argc, IntPtr* argv)
        {
            var db = sqlite3_context_db_handle(context);
            var target = "\"" + Marshal.PtrToStringUTF8(sqlite3_value_text(argv[0])).Replace("\"", "\"\"") + "\"";
            var name = "'\"' || replace(name, '\"', '\"\"') || '\"'";
            var statements = new List<string>();
            var error = Exec(db, $@"SELECT 'CREATE TABLE {target}.' || substr(sql, 14) FROM main.sqlite_master
                    WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND sql LIKE 'CREATE TABLE %';
                SELECT 'INSERT INTO {target}.' || {name} || ' SELECT * FROM main.' || {name} FROM main.sqlite_master
                    WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND sql LIKE 'CREATE TABLE %';
                SELECT 'CREATE INDEX {target}.' || substr(sql, 14) FROM main.sqlite_master
                    WHERE type = 'index' AND name NOT LIKE 'sqlite_%' AND sql LIKE 'CREATE INDEX %';
                SELECT 'CREATE UNIQUE INDEX {target}.' || substr(sql, 21) FROM main.sqlite_master
                    WHERE type = 'index' AND name NOT LIKE 'sqlite_%' AND sql LIKE 'CREATE UNIQUE INDEX %';", statements);
            for (var i = 0; error == null && i < statements.Count; i++)
                error = Exec(db, statements[i], null);
            if (error != null)
                sqlite3_result_error(context, error, -1);
        }

        /// <summary>
        /// Runs the SQL on the connection and adds the first column of each row to the rows given;
        /// returns SQLite's error message, or null.
        /// </summary>
        private static string Exec(IntPtr db, string sql, List<string> rows)
        {
            var handle = GCHandle.Alloc(rows);
            try
            {
                if (sqlite3_exec(db, sql, &AddRow, GCHandle.ToIntPtr(handle), out var message) == 0)
                    return null;
                var error = Marshal.PtrToStringUTF8(message);
                sqlite3_free(message);
                return error;
            }
            finally
            {
                handle.Free();
            }
        }

        [UnmanagedCallersOnly]
        private static int AddRow(IntPtr rows, int columns, IntPtr* values, IntPtr* names)
        {
            (GCHandle.FromIntPtr(rows).Target as List<string>)?.Add(Marshal.PtrToStringUTF8(values[0]));
            return 0;
        }

        [DllImport(Library)]
        private static extern int sqlite3_auto_extension(delegate* unmanaged<IntPtr, IntPtr, IntPtr, int> init);

        [DllImport(Library)]
        private static extern int sqlite3_create_function_v2(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int argc, int encoding, IntPtr data,
            delegate* unmanaged<IntPtr, int, IntPtr*, void> func, void* step, void* final, void* destroy);

        [DllImport(Library)]
        private static extern IntPtr sqlite3_context_db_handle(IntPtr context);

        [DllImport(Library)]
        private static extern IntPtr sqlite3_value_text(IntPtr value);

        [DllImport(Library)]
        private static extern int sqlite3_exec(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string sql,
            delegate* unmanaged<IntPtr, int, IntPtr*, IntPtr*, int> callback, IntPtr data, out IntPtr errorMessage);

        [DllImport(Library)]
        private static extern void sqlite3_result_error(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string message, int length);

        [DllImport(Library)]
        private static extern void sqlite3_free(IntPtr pointer);
    }
}
