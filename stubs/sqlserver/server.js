'use strict';
// Stand-in for SQL Server: speaks TDS on 127.0.0.1 to System.Data.SqlClient and runs the T-SQL of
// db/*.sql (loaded at start, data kept in memory) through alasql.
// Usage: node server.js PORT [DB_FOLDER] [--log]
const net = require('net');
const fs = require('fs');
const path = require('path');
const { Engine } = require('./engine');
const { Connection } = require('./tds');

const args = process.argv.slice(2);
const port = Number(args[0] || 1433);
const folder = args[1] && !args[1].startsWith('--') ? args[1] : path.join(__dirname, '..', '..', 'db');
const log = args.includes('--log') ? line => console.log(line) : null;

const engine = new Engine();
for (const file of fs.readdirSync(folder).filter(f => f.toLowerCase().endsWith('.sql')).sort()) {
  engine.loadScript(fs.readFileSync(path.join(folder, file), 'utf8'), file);
}
net.createServer(socket => new Connection(socket, engine, log))
  .listen(port, '127.0.0.1', () => console.log(`SQL Server stand-in listening on 127.0.0.1:${port}`));
