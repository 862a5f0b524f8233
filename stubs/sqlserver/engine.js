'use strict';
// Part of the SQL Server stand-in: runs T-SQL. Tables and queries are alasql's; this file keeps
// the catalog (column types, procedures, functions), runs control flow and procedure calls, turns
// T-SQL query text into alasql's dialect, and gives results SQL Server's types.
const alasql = require('alasql');
const { parse, isWord, isOp } = require('./parser');
const T = require('./types');
const { SqlError } = T;

// ---- alasql, taught SQL Server's comparison, arithmetic and NULL rules ----
alasql.tsql = {
  cmp: T.cmp, arith: T.arith, like: T.like, inList: T.inList,
  not: v => (v === undefined || v === null ? undefined : !v),
  between: (v, a, b, not) => {
    const r1 = T.cmp('>=', v, a), r2 = T.cmp('<=', v, b);
    const r = r1 === undefined || r2 === undefined ? (r1 === false || r2 === false ? false : undefined) : r1 && r2;
    return not && r !== undefined ? !r : r;
  },
};
const CMP_OPS = new Set(['=', '<>', '!=', '<', '>', '<=', '>=']);
const ARITH_OPS = new Set(['+', '-', '*', '/', '%']);
const opToJS = alasql.yy.Op.prototype.toJS;
alasql.yy.Op.prototype.toJS = function (context, tableid, defcols) {
  const js = e => e.toJS(context, tableid, defcols);
  const op = JSON.stringify(this.op);
  if (!this.allsome) {
    // alasql reads IS NOT NULL as IS (NOT NULL); the NOT below would make that NULL.
    if (this.op === 'IS' && this.right instanceof alasql.yy.UniOp && this.right.op === 'NOT') return `(${js(this.left)} != null)`;
    if (CMP_OPS.has(this.op)) return `alasql.tsql.cmp(${op},${js(this.left)},${js(this.right)})`;
    if (ARITH_OPS.has(this.op)) return `alasql.tsql.arith(${op},${js(this.left)},${js(this.right)})`;
    if (this.op === 'LIKE' || this.op === 'NOT LIKE') return `alasql.tsql.like(${js(this.left)},${js(this.right)},${this.op === 'NOT LIKE'})`;
    if (this.op === 'BETWEEN' || this.op === 'NOT BETWEEN') return `alasql.tsql.between(${js(this.left)},${js(this.right1)},${js(this.right2)},${this.op === 'NOT BETWEEN'})`;
    if (this.op === 'IN' || this.op === 'NOT IN') {
      const not = this.op === 'NOT IN';
      if (Array.isArray(this.right)) return `alasql.tsql.inList(${js(this.left)},[${this.right.map(js).join(',')}],${not})`;
      if (this.right instanceof alasql.yy.Select) return `alasql.tsql.inList(${js(this.left)},alasql.utils.flatArray(this.queriesfn[${this.queriesidx}](params,null,${context})),${not})`;
    }
  }
  return opToJS.call(this, context, tableid, defcols);
};
// alasql hands an IN (SELECT ...) subquery every subquery parsed before it in the statement as its
// own and gives it the first place in the statement's list, so of two subqueries in a statement
// both ran the later one. It stays in the statement's list, after the others, as scalar and EXISTS
// subqueries do (a subquery without a list of its own uses the statement's).
const performAction = alasql.parser.performAction;
alasql.parser.performAction = function (yytext, yyleng, yylineno, yy, yystate, $$) {
  const before = yy.queries;
  const result = performAction.apply(this, arguments);
  const op = this.$;
  if (before && before.length && op instanceof alasql.yy.Op && (op.op === 'IN' || op.op === 'NOT IN') && op.right instanceof alasql.yy.Select
      && yy.queries !== before && yy.queries.length === 1 && yy.queries[0] === op.right) {
    delete op.right.queries;
    before.push(op.right);
    yy.queries = before;
    op.queriesidx = before.length - 1;
  }
  return result;
};
// A subquery inside an EXISTS subquery is listed with the statement's subqueries, but alasql
// compiles the EXISTS subquery without that list, so it could not run one (EXISTS (SELECT ...
// WHERE x < (SELECT SUM(...) ...)) failed): it gets the statement's list, as the other subqueries do.
const compileQueries = alasql.yy.Select.prototype.compileQueries;
alasql.yy.Select.prototype.compileQueries = function (query) {
  const result = compileQueries.call(this, query);
  for (const nq of query.existsfn || []) if (!nq.query.queriesfn) nq.query.queriesfn = query.queriesfn;
  return result;
};
const uniOpToJS = alasql.yy.UniOp.prototype.toJS;
alasql.yy.UniOp.prototype.toJS = function (context, tableid, defcols) {
  if (this.op === 'NOT') return `alasql.tsql.not(${this.right.toJS(context, tableid, defcols)})`;
  return uniOpToJS.call(this, context, tableid, defcols);
};
// CASE as nested conditionals (alasql's own names a variable that clashes inside UPDATE); the
// simple form compares as '=' compares.
alasql.yy.CaseValue.prototype.toJS = function (context, tableid, defcols) {
  const js = e => e.toJS(context, tableid, defcols);
  const subject = this.expression ? js(this.expression) : null;
  let s = this.elses ? js(this.elses) : 'undefined';
  for (let i = this.whens.length - 1; i >= 0; i--) {
    const w = this.whens[i];
    const cond = subject === null ? js(w.when) : `alasql.tsql.cmp('=',${subject},${js(w.when)})`;
    s = `((${cond}) ? (${js(w.then)}) : ${s})`;
  }
  return s;
};
// A column named through the alias of a table must be a column of that table, as SQL Server
// requires (alasql would read it as NULL).
const compileDefCols = alasql.yy.Select.prototype.compileDefCols;
alasql.yy.Select.prototype.compileDefCols = function (query, databaseid) {
  const defcols = compileDefCols.call(this, query, databaseid);
  defcols['..'] = {};
  for (const f of [...(this.from || []), ...(this.joins || []).map(j => Object.assign({ as: j.as }, j.table))]) {
    if (f.tableid && !(f instanceof alasql.yy.Select)) defcols['..'][f.as || f.tableid] = alasql.databases[f.databaseid || databaseid].tables[f.tableid];
  }
  return defcols;
};
const columnToJS = alasql.yy.Column.prototype.toJS;
alasql.yy.Column.prototype.toJS = function (context, tableid, defcols) {
  const table = this.tableid && defcols && defcols['..'] && defcols['..'][this.tableid];
  if (table && table.columns && !table.columns.some(c => c.columnid === this.columnid)) throw new SqlError(`Invalid column name '${this.columnid}'.`, 207);
  return columnToJS.call(this, context, tableid, defcols);
};
// MIN and MAX of any type, NULLs left out (alasql's own take only numbers and dates).
const extreme = op => (v, acc, stage) => {
  if (stage === 1) return T.isNull(v) ? null : v;
  if (stage === 2) return T.isNull(v) ? acc : T.isNull(acc) || T.cmp(op, v, acc) ? v : acc;
  return acc === undefined ? null : acc;
};
alasql.aggr.T_MAX = extreme('>');
alasql.aggr.T_MIN = extreme('<');
for (const [name, fn] of Object.entries(T.functions)) alasql.fn['T_' + name] = fn;
alasql.fn.T_BACKSLASH = s => s.replace(/\u0001/g, '\\');
alasql.fn.T_SUM_OF = (sum, count) => (count ? sum : null);
// alasql compares an ORDER BY expression with == to go on to the next key: a date is compared by its value.
alasql.fn.T_ORDER_KEY = v => (v instanceof Date ? v.valueOf() : v);

const db = () => alasql.databases.alasql;
const RECORDSET = {};

// Words that alasql reads as keywords; any other word is a name and goes to alasql in brackets.
const KEYWORDS = new Set(['SELECT', 'FROM', 'WHERE', 'AND', 'OR', 'NOT', 'NULL', 'IS', 'IN', 'LIKE', 'BETWEEN', 'EXISTS', 'CASE',
  'WHEN', 'THEN', 'ELSE', 'END', 'AS', 'ON', 'JOIN', 'INNER', 'LEFT', 'RIGHT', 'OUTER', 'FULL', 'CROSS', 'GROUP', 'BY', 'ORDER', 'ASC',
  'DESC', 'HAVING', 'TOP', 'DISTINCT', 'UNION', 'ALL', 'INSERT', 'INTO', 'VALUES', 'UPDATE', 'SET', 'DELETE', 'OFFSET', 'ROWS',
  'FETCH', 'NEXT', 'ONLY', 'ROW', 'APPLY', 'PERCENT', 'DEFAULT', 'EXCEPT', 'INTERSECT', 'ANY', 'SOME', 'OVER', 'PARTITION', 'ESCAPE',
  'COUNT', 'SUM', 'MIN', 'MAX', 'AVG']);
const AGGREGATES = new Set(['COUNT', 'SUM', 'MIN', 'MAX', 'AVG']);
const DATEPART_FUNCTIONS = new Set(['DATEADD', 'DATEDIFF', 'DATEPART', 'DATENAME']);
const ERROR_FUNCTIONS = { ERROR_MESSAGE: 'G_ERRMSG', ERROR_NUMBER: 'G_ERRNUM', ERROR_SEVERITY: 'G_ERRSEV', ERROR_STATE: 'G_ERRSTATE', ERROR_LINE: 'G_ERRLINE', ERROR_PROCEDURE: 'G_ERRPROC' };
const SYSVARS = { IDENTITY: 'G_IDENTITY', ROWCOUNT: 'G_ROWCOUNT', ERROR: 'G_ERRNUM', TRANCOUNT: 'G_ZERO', FETCH_STATUS: 'G_ZERO' };

// A string literal for alasql, which takes a backslash in a literal as an escape where T-SQL takes it
// as itself: a literal holding one is passed with a stand-in character that T_BACKSLASH turns back.
const sqlString = s => String(s).includes('\\')
  ? "T_BACKSLASH('" + String(s).replace(/'/g, "''").replace(/\\/g, '\u0001') + "')"
  : "'" + String(s).replace(/'/g, "''") + "'";
const findClose = (tokens, open) => {
  let depth = 0;
  for (let i = open; i < tokens.length; i++) {
    if (isOp(tokens[i], '(')) depth++;
    else if (isOp(tokens[i], ')') && --depth === 0) return i;
  }
  throw new SqlError("Incorrect syntax near '('.", 102, 15);
};
const typeText = type => type.name + (type.len ? `(${type.len < 0 ? 'MAX' : type.len})` : type.prec ? `(${type.prec},${type.scale})` : '');

class Engine {
  constructor() {
    this.tables = new Map();   // upper-case name -> { name, columns: [{ name, type, identity, defaultExpr }] }
    this.procs = new Map();
    this.functions = new Map();
    this.tvfCount = 0;
    this.rowCount = 0;
  }

  // ---- scripts and batches ----

  loadScript(text, file) {
    for (const batch of text.split(/^\s*GO\s*;?\s*$/im)) {
      if (!batch.trim()) continue;
      try { this.runBatch(batch, this.newSession()); } catch (e) {
        throw new Error(`${file}: ${e.message}\n--- in batch ---\n${batch.trim().slice(0, 400)}`);
      }
    }
  }

  newSession() { return { identity: null, rowcount: 0 }; }

  // Runs a batch; returns its events: { rows: { columns, rows } } and { count } in order.
  runBatch(text, session, vars = null) {
    const stmts = parse(text);
    const ctx = this.newContext(session, 'batch', stmts.scope);
    if (vars) for (const v of vars) ctx.vars.set(v.name, { type: v.type, value: v.value });
    this.runStatements(stmts, ctx);
    return ctx;
  }

  newContext(session, name, scope = null) {
    return { session, name, scope, vars: new Map(), events: [], returnValue: null, error: null };
  }

  // ---- procedures ----

  callProc(name, args, session) {
    const key = name.replace(/^\[|\]$/g, '').replace(/^(\[?dbo\]?\.)/i, '').replace(/^\[|\]$/g, '').toUpperCase();
    if (key === 'SP_EXECUTESQL') return this.executeSql(args, session);
    const proc = this.procs.get(key);
    if (!proc) throw new SqlError(`Could not find stored procedure '${name}'.`, 2812);
    const ctx = this.newContext(session, proc.name, proc.body.scope);
    const bound = new Set();
    args.forEach((arg, i) => {
      const param = arg.name ? proc.params.find(p => p.name === arg.name.trim().replace(/^@/, '').toUpperCase()) : proc.params[i];
      if (!param) throw new SqlError(`@${arg.name} is not a parameter for procedure ${proc.name}.`, 8145);
      bound.add(param.name);
      const value = arg.value === undefined ? this.paramDefault(proc, param) : T.convert(arg.value, param.type);
      ctx.vars.set(param.name, { type: param.type, value });
    });
    for (const param of proc.params) {
      if (!bound.has(param.name)) ctx.vars.set(param.name, { type: param.type, value: this.paramDefault(proc, param) });
    }
    this.runStatements(proc.body, ctx);
    const outputs = args.filter(a => a.output).map(a => {
      const param = a.name ? proc.params.find(p => p.name === a.name.trim().replace(/^@/, '').toUpperCase()) : proc.params[args.indexOf(a)];
      return { name: a.name, value: ctx.vars.get(param.name).value, type: param.type };
    });
    return { events: ctx.events, returnValue: ctx.returnValue === null ? 0 : ctx.returnValue, outputs };
  }

  paramDefault(proc, param) {
    if (!param.defaultExpr) throw new SqlError(`Procedure or function '${proc.name}' expects parameter '@${param.name}', which was not supplied.`, 201);
    return T.convert(this.evaluate(param.defaultExpr, this.newContext(null, proc.name)), param.type);
  }

  // sp_executesql: the text, the declaration of its parameters, then their values.
  executeSql(args, session) {
    const text = args[0].value;
    const declared = [];
    if (args[1] && args[1].value) {
      const ctx = this.runBatch('DECLARE ' + args[1].value.replace(/\b(OUTPUT|OUT)\b/gi, ''), session);
      for (const [name, v] of ctx.vars) declared.push({ name, type: v.type, value: null });
    }
    for (const arg of args.slice(2)) {
      const d = declared.find(x => x.name === arg.name.replace(/^@/, '').toUpperCase());
      if (d) d.value = T.convert(arg.value, d.type);
    }
    const ctx = this.runBatch(text, session, declared);
    const outputs = args.slice(2).filter(a => a.output).map(a => {
      const v = ctx.vars.get(a.name.replace(/^@/, '').toUpperCase());
      return { name: a.name, value: v.value, type: v.type };
    });
    return { events: ctx.events, returnValue: 0, outputs };
  }

  // ---- statements ----

  runStatements(list, ctx) {
    for (const stmt of list) {
      const signal = this.run(stmt, ctx);
      if (signal) return signal;
    }
    return null;
  }

  run(s, ctx) {
    switch (s.k) {
      case 'noop': return null;
      case 'block': return this.runStatements(s.body, ctx);
      case 'if': {
        if (this.test(s.cond, ctx)) return this.run(s.then, ctx);
        return s.otherwise ? this.run(s.otherwise, ctx) : null;
      }
      case 'while': {
        while (this.test(s.cond, ctx)) {
          const signal = this.run(s.body, ctx);
          if (signal === 'break') break;
          if (signal && signal !== 'continue') return signal;
        }
        return null;
      }
      case 'break': case 'continue': return s.k;
      case 'return':
        ctx.returnValue = s.expr ? this.evaluate(s.expr, ctx) : null;
        return 'return';
      case 'try': {
        try { return this.runStatements(s.body, ctx); } catch (e) {
          if (!(e instanceof SqlError)) throw e;
          ctx.error = e;
          return this.runStatements(s.handler, ctx);
        }
      }
      case 'declare':
        for (const v of s.vars) {
          if (v.table) this.createTable(v.table, v.columns, true);
          else ctx.vars.set(v.name, { type: v.type, value: v.init ? T.convert(this.evaluate(v.init, ctx, s.scope), v.type) : null });
        }
        return null;
      case 'set': {
        const v = this.variable(ctx, s.name);
        let value = this.evaluate(s.expr, ctx, s.scope);
        if (s.op !== '=') value = T.arith(s.op[0], v.value, value);
        v.value = T.convert(value, v.type);
        return null;
      }
      case 'select': return this.select(s, ctx);
      case 'dml': return this.dml(s, ctx);
      case 'insert_exec': case 'insert_select': {
        const inner = this.newContext(ctx.session, ctx.name, ctx.scope);
        inner.vars = ctx.vars;
        this.run(s.exec || s.select, inner);
        const results = inner.events.filter(e => e.rows);
        const meta = this.table(s.table);
        const columns = s.columns || meta.columns.filter(c => !c.identity).map(c => c.name);
        let count = 0;
        for (const r of results) {
          for (const row of r.rows.rows) {
            const record = {};
            columns.forEach((c, i) => { record[c] = row[i]; });
            this.insertRecord(meta, record, ctx);
            count++;
          }
        }
        ctx.session.rowcount = count;
        ctx.events.push({ count });
        return null;
      }
      case 'truncate': {
        const t = db().tables[this.tableName(s.table)];
        if (!t) throw new SqlError(`Invalid object name '${s.table}'.`, 208);
        t.data = [];
        t.dirty = true;
        return null;
      }
      case 'exec': {
        let name = s.name;
        if (name.var) name = String(this.variable(ctx, name.var).value);
        const args = s.args.map(a => ({
          name: a.name, output: a.output,
          value: a.expr.length === 1 && isWord(a.expr[0], 'DEFAULT') ? undefined : this.evaluate(a.expr, ctx, s.scope),
        }));
        const result = this.callProc(name, args, ctx.session);
        ctx.events.push(...result.events);
        result.outputs.forEach(o => {
          const arg = s.args.find(a => a.name === o.name) || s.args[result.outputs.indexOf(o)];
          const target = arg.expr[0];
          if (target && target.k === 'var') { const v = this.variable(ctx, target.u); v.value = T.convert(o.value, v.type); }
        });
        if (s.resultVar) { const v = this.variable(ctx, s.resultVar); v.value = T.convert(result.returnValue, v.type); }
        return null;
      }
      case 'exec_sql': {
        const text = this.evaluate(s.expr, ctx, s.scope);
        const args = [{ value: text }];
        if (s.args.length) {
          args.push({ value: this.evaluate(s.args[0].expr, ctx, s.scope) });
          for (const a of s.args.slice(1)) args.push({ name: a.name, value: this.evaluate(a.expr, ctx, s.scope), output: a.output });
        }
        const result = this.executeSql(args, ctx.session);
        ctx.events.push(...result.events);
        return null;
      }
      case 'raiserror': {
        const [msg, severity, state, ...rest] = s.args.map(a => this.evaluate(a, ctx));
        let text = typeof msg === 'number' ? `Error ${msg}` : String(msg);
        let i = 0;
        text = text.replace(/%[-+ #0]*\d*(?:\.\d+)?[sdiuxXo]/g, () => T.toStringValue(rest[i++]) ?? '(null)');
        throw new SqlError(text, typeof msg === 'number' ? msg : 50000, T.toNumber(severity), T.toNumber(state));
      }
      case 'throw': {
        if (!s.args.length) { if (ctx.error) throw ctx.error; throw new SqlError('THROW without parameters should be executed inside a CATCH block.', 10704); }
        const [num, msg, state] = s.args.map(a => this.evaluate(a, ctx));
        throw new SqlError(String(msg), T.toNumber(num), 16, T.toNumber(state));
      }
      case 'create_table': this.createTable(s.name, s.columns, false); return null;
      case 'create_proc': this.procs.set(s.name, { name: s.name, params: s.params, body: s.body }); return null;
      case 'create_function': this.defineFunction(s); return null;
      case 'drop':
        for (const name of s.names) {
          if (s.kind === 'TABLE') { alasql(`DROP TABLE IF EXISTS [${this.tableName(name)}]`); this.tables.delete(this.tableName(name)); }
          if (s.kind.startsWith('PROC')) this.procs.delete(name);
          if (s.kind === 'FUNCTION') this.functions.delete(name);
        }
        return null;
      default: throw new Error('statement ' + s.k);
    }
  }

  variable(ctx, name) {
    const v = ctx.vars.get(name);
    if (!v) throw new SqlError(`Must declare the scalar variable "@${name}".`, 137, 15);
    return v;
  }

  // ---- tables ----

  tableName(name) { return name.startsWith('#') ? 'TMP_' + name.slice(1) : name; }

  table(name) {
    const meta = this.tables.get(this.tableName(name));
    if (!meta) throw new SqlError(`Invalid object name '${name}'.`, 208);
    return meta;
  }

  createTable(name, columns, replace) {
    const alasqlName = this.tableName(name);
    if (this.tables.has(alasqlName)) {
      if (!replace) throw new SqlError(`There is already an object named '${name}' in the database.`, 2714);
      alasql(`DROP TABLE IF EXISTS [${alasqlName}]`);
    }
    const defs = columns.map(c => `[${c.name}] ${typeText(c.type).replace('(MAX)', '')}` + (c.identity ? ` IDENTITY(${c.identity[0]},${c.identity[1]})` : ''));
    // Every row carries a hidden row id, by which UPDATE and DELETE find the rows they touch.
    alasql(`CREATE TABLE [${alasqlName}] (${defs.join(', ')}, [__RID] INT)`);
    this.tables.set(alasqlName, { name: alasqlName, columns });
  }

  // Gives a table's new or changed rows its column types, defaults and length limits.
  normalize(meta, rows, ctx, inserted) {
    for (const row of rows) {
      if (inserted) row.__RID = ++this.rowCount;
      for (const col of meta.columns) {
        let v = row[col.name];
        if (inserted && v === undefined && col.defaultExpr) v = this.evaluate(col.defaultExpr, ctx);
        if (v === undefined) v = null;
        v = T.convert(v, col.type, undefined, false);
        if (typeof v === 'string' && col.type.len > 0 && v.length > col.type.len) throw new SqlError('String or binary data would be truncated.', 8152);
        if (v === null && col.nullable === false && !col.identity) throw new SqlError(`Cannot insert the value NULL into column '${col.name}', table '${meta.name}'; column does not allow nulls.`, 515);
        row[col.name] = v;
      }
    }
  }

  insertRecord(meta, record, ctx) {
    const t = db().tables[meta.name];
    const id = meta.columns.find(c => c.identity);
    if (id) {
      const ident = t.identities[id.name];
      record[id.name] = ident.value;
      ident.value += ident.step;
      ctx.session.identity = record[id.name];
    }
    this.normalize(meta, [record], ctx, true);
    t.data.push(record);
    t.dirty = true;
  }

  // ---- queries ----

  // alasql text of a query or expression, cached on the token list.
  translate(tokens, scope) {
    if (tokens.sql === undefined) {
      const out = [];
      const tvfs = [];
      this.rewrite(tokens, 0, tokens.length, scope, out, tvfs);
      tokens.parts = out;
      tokens.sql = out.join(' ');
      tokens.tvfs = tvfs;
    }
    return tokens;
  }

  rewrite(tokens, from, to, scope, out, tvfs) {
    let depth = 0, orderBy = -1;
    for (let i = from; i < to; i++) {
      const t = tokens[i], next = tokens[i + 1], prev = tokens[i - 1], column = tokens[i + 2];
      // In ORDER BY, table.column is the table's column also where a select item is named after
      // it; alasql takes such a name for the select item unless it is an expression.
      if (orderBy >= 0 && ['word', 'ident'].includes(t.k) && t.u !== 'DBO' && isOp(next, '.') && column
          && ['word', 'ident'].includes(column.k) && !isOp(tokens[i + 3], '(')
          && tokens.some((x, j) => x.u === column.u && isWord(tokens[j - 1], 'AS'))) {
        out.push(`T_ORDER_KEY([${t.u}].[${column.u}])`);
        i += 2;
        continue;
      }
      switch (t.k) {
        case 'str':
          out.push(isWord(prev, 'AS') ? `[${t.v.toUpperCase()}]` : sqlString(t.v));
          break;
        case 'num': out.push(t.text || String(t.v)); break;
        case 'var': {
          const table = scope && scope.tableVars.get(t.u);
          out.push(table ? `[${table}]` : `$V_${t.u}`);
          break;
        }
        case 'sysvar':
          if (!SYSVARS[t.u]) throw new SqlError(`Must declare the scalar variable "@@${t.v}".`, 137, 15);
          out.push('$' + SYSVARS[t.u]);
          break;
        case 'temp': out.push(`[TMP_${t.u}]`); break;
        case 'ident': out.push(`[${t.u}]`); break;
        case 'op':
          if (t.v === '(') depth++;
          else if (t.v === ')' && --depth < orderBy) orderBy = -1;
          out.push(t.v === '!=' ? '<>' : t.v);
          break;
        case 'word': {
          if (t.u === 'ORDER' && isWord(next, 'BY')) orderBy = depth;
          if (t.u === 'DBO' && isOp(next, '.')) { i++; break; }
          if (t.u === 'WITH' && isOp(next, '(') && isWord(tokens[i + 2], 'NOLOCK', 'ROWLOCK', 'UPDLOCK', 'READPAST', 'HOLDLOCK', 'NOWAIT')) { i = findClose(tokens, i + 1); break; }
          if (t.u === 'TOP' && isOp(next, '(')) {
            const close = findClose(tokens, i + 1);
            out.push('TOP');
            this.rewrite(tokens, i + 2, close, scope, out, tvfs);
            i = close;
            break;
          }
          if (isOp(next, '(')) {
            const close = findClose(tokens, i + 1);
            if (this.functions.has(t.u) && this.functions.get(t.u).kind !== 'scalar') {
              tvfs.push({ name: t.u, args: splitArgs(tokens, i + 2, close), index: out.length });
              out.push(null);
              i = close;
              break;
            }
            if (t.u === 'SCOPE_IDENTITY') { out.push('$G_IDENTITY'); i = close; break; }
            if (ERROR_FUNCTIONS[t.u]) { out.push('$' + ERROR_FUNCTIONS[t.u]); i = close; break; }
            if (t.u === 'CAST') {
              const asAt = topLevelWord(tokens, i + 2, close, 'AS');
              out.push('T_CAST(');
              this.rewrite(tokens, i + 2, asAt, scope, out, tvfs);
              out.push(',', sqlString(tokens.slice(asAt + 1, close).map(x => x.text || x.v).join('')), ')');
              i = close;
              break;
            }
            if (t.u === 'CONVERT') {
              const comma = topLevelOp(tokens, i + 2, close, ',');
              out.push('T_CONVERT(', sqlString(tokens.slice(i + 2, comma).map(x => x.text || x.v).join('')), ',');
              this.rewrite(tokens, comma + 1, close, scope, out, tvfs);
              out.push(')');
              i = close;
              break;
            }
            if (DATEPART_FUNCTIONS.has(t.u)) {
              out.push(`T_${t.u}(`, sqlString(tokens[i + 2].v));
              this.rewrite(tokens, i + 3, close + 1, scope, out, tvfs);
              i = close;
              break;
            }
            if (t.u === 'SUM') {
              // SUM over no rows, or over NULLs alone, is NULL in T-SQL, where alasql gives 0.
              out.push('T_SUM_OF(SUM(');
              this.rewrite(tokens, i + 2, close, scope, out, tvfs);
              out.push('),COUNT(');
              this.rewrite(tokens, i + 2, close, scope, out, tvfs);
              out.push('))');
              i = close;
              break;
            }
            if (t.u === 'MIN' || t.u === 'MAX') {
              out.push(`T_${t.u}(`);
              this.rewrite(tokens, isWord(tokens[i + 2], 'DISTINCT', 'ALL') ? i + 3 : i + 2, close, scope, out, tvfs);
              out.push(')');
              i = close;
              break;
            }
            if (T.functions[t.u] && !AGGREGATES.has(t.u)) { out.push('T_' + t.u); break; }
            if (this.functions.has(t.u)) { out.push('U_' + t.u); break; }
            out.push(t.u);
            break;
          }
          out.push(KEYWORDS.has(t.u) ? t.u : `[${t.u}]`);
          break;
        }
        default: throw new Error('token ' + t.k);
      }
    }
  }

  // Values for the alasql parameters of a query.
  params(ctx) {
    const p = { G_IDENTITY: ctx.session ? ctx.session.identity : null, G_ROWCOUNT: ctx.session ? ctx.session.rowcount : 0, G_ZERO: 0 };
    const e = ctx.error;
    Object.assign(p, { G_ERRMSG: e ? e.message : null, G_ERRNUM: e ? e.number : 0, G_ERRSEV: e ? e.cls : null, G_ERRSTATE: e ? e.state : null, G_ERRLINE: e ? 1 : null, G_ERRPROC: e ? ctx.name : null });
    for (const [name, v] of ctx.vars) p['V_' + name] = v.value;
    return p;
  }

  // Runs alasql on translated tokens, first filling any table-valued function they read.
  query(tokens, ctx, scope, prefix = '', suffix = '') {
    scope = scope || ctx.scope;
    this.translate(tokens, scope);
    let sql = tokens.sql;
    if (tokens.tvfs.length) {
      const parts = tokens.parts.slice();
      for (const f of tokens.tvfs) parts[f.index] = `[${this.fillTableFunction(f, ctx, scope)}]`;
      sql = parts.join(' ');
    }
    if (prefix === RECORDSET) { sql = sql.replace(/^SELECT /, 'SELECT RECORDSET '); prefix = ''; }
    try {
      return alasql(prefix + sql + suffix, this.params(ctx));
    } catch (e) {
      if (e instanceof SqlError) throw e;
      throw translateError(e);
    }
  }

  evaluate(tokens, ctx, scope) {
    const rows = this.query(tokens, ctx, scope, 'SELECT (', ') AS [V]');
    return rows.length ? (rows[0].V === undefined ? null : rows[0].V) : null;
  }

  test(tokens, ctx, scope) {
    return this.query(tokens, ctx, scope, 'SELECT 1 AS [V] WHERE ').length > 0;
  }

  select(s, ctx) {
    if (s.assign) {
      if (!s.assignTokens) s.assignTokens = assignmentSelect(s.tokens);
      const rows = this.query(s.assignTokens.tokens, ctx, s.scope);
      ctx.session.rowcount = rows.length;
      for (const row of rows) {
        s.assignTokens.targets.forEach((target, i) => {
          const v = this.variable(ctx, target.name);
          let value = row['A' + i] === undefined ? null : row['A' + i];
          if (target.op !== '=') value = T.arith('+', v.value, value);
          v.value = T.convert(value, v.type);
        });
      }
      return null;
    }
    const result = this.query(s.tokens, ctx, s.scope, RECORDSET);
    const shaped = this.shape(result, s, ctx);
    ctx.session.rowcount = shaped.rows.length;
    ctx.events.push({ rows: shaped }, { count: shaped.rows.length, select: true });
    return null;
  }

  dml(s, ctx) {
    const tokens = s.tokens;
    let target = s.verb === 'INSERT' ? s.table : dmlTarget(tokens, s.scope || ctx.scope);
    if (!this.tables.has(this.tableName(target))) {
      // The target may be an alias of a table in the statement's FROM clause.
      const alias = referencedTables(tokens, s.scope || ctx.scope).aliases.find(a => a[0] === target && a[1] !== target);
      if (alias) target = alias[1];
    }
    const meta = this.tables.get(this.tableName(target));
    const t = meta && db().tables[meta.name];
    if (!meta || !t) throw new SqlError(`Invalid object name '${target}'.`, 208);
    const before = t.data.length;
    const snapshot = t.data.map(r => Object.assign({}, r));
    // alasql keeps the join indexes it builds on a table until the table is marked dirty, which
    // its own UPDATE does not do, nor do the rows the stand-in adds or puts back itself.
    t.dirty = true;
    const idColumn = meta.columns.find(c => c.identity);
    const idBefore = idColumn ? t.identities[idColumn.name].value : null;
    let count;
    try {
      if (s.defaultValues) {
        this.insertRecord(meta, {}, ctx);
        count = 1;
      } else if (s.verb === 'INSERT') {
        count = this.query(withColumnList(s, meta), ctx, s.scope);
        this.normalize(meta, t.data.slice(before), ctx, true);
      } else {
        count = this.updateOrDelete(s, meta, t, ctx);
      }
    } catch (e) {
      t.data = snapshot;
      if (idColumn) t.identities[idColumn.name].value = idBefore;
      throw e;
    }
    if (idColumn && t.identities[idColumn.name].value !== idBefore) ctx.session.identity = t.identities[idColumn.name].value - t.identities[idColumn.name].step;
    ctx.session.rowcount = count;
    ctx.events.push({ count });
    return null;
  }

  // UPDATE and DELETE run as a SELECT of the row ids they touch, with the new values (alasql's
  // own can neither join nor correlate a subquery): SET expressions all see the old row.
  updateOrDelete(s, meta, t, ctx) {
    if (!s.rowQuery) s.rowQuery = rowQuery(s, meta);
    const q = s.rowQuery;
    const rows = this.query(q.tokens, ctx, s.scope);
    const byId = new Map(t.data.map(r => [r.__RID, r]));
    const touched = new Map();
    for (const r of rows) {
      const row = byId.get(r.__K);
      if (row && !touched.has(row)) touched.set(row, r);
    }
    if (s.verb === 'DELETE') {
      t.data = t.data.filter(r => !touched.has(r));
    } else {
      for (const [row, r] of touched) q.assignments.forEach((a, n) => { row[a.column] = r['__V' + n] === undefined ? null : r['__V' + n]; });
      this.normalize(meta, [...touched.keys()], ctx, false);
    }
    return touched.size;
  }

  // Columns and rows of a SELECT with SQL Server's types: the column's own type where the item
  // reads a column, else the type that CAST, CONVERT, a variable, a literal or a function gives,
  // else the type the values have.
  shape(result, s, ctx) {
    if (!s.items) s.items = selectItems(s.tokens);
    result.columns = result.columns.filter(c => c.columnid !== '__RID');
    // alasql gives a grouped query without rows the columns of its tables: it has its select list's.
    if (!result.data.length && s.items && !s.items.some(it => it.star) && s.items.length !== result.columns.length)
      result.columns = s.items.map(it => ({ columnid: it.alias || it.tokens[it.tokens.length - 1].v }));
    const names = result.columns.map(c => c.columnid);
    const positional = s.items && !s.items.some(it => it.star) && s.items.length === names.length;
    const refs = referencedTables(s.tokens, s.scope || ctx.scope);
    const tables = refs.map(n => this.tables.get(this.tableName(n))).filter(Boolean);
    const aliases = new Map();
    for (const [alias, n] of refs.aliases) if (this.tables.has(this.tableName(n))) aliases.set(alias, this.tables.get(this.tableName(n)));
    this.derivedTables(s.tokens, tables, aliases, ctx);
    const columns = result.columns.map((c, i) => {
      let type = positional ? this.itemType(s.items[i].tokens, tables, ctx, aliases) : null;
      if (!type && c.dbtypeid) {
        try { type = T.makeType(c.dbtypeid, c.dbsize ? [c.dbsize] : c.dbprecision ? [c.dbprecision, c.dbscale || 0] : null, 'column'); } catch (e) { type = null; }
        const col = this.findColumn(tables, c.columnid);
        if (col) type = col.type;
      }
      return { name: positional && s.items[i].alias ? s.items[i].alias : c.columnid, type };
    });
    const rows = result.data.map(r => names.map(n => (r[n] === undefined ? null : r[n])));
    columns.forEach((col, i) => {
      if (!col.type) col.type = inferType(rows.map(r => r[i]));
      for (const r of rows) r[i] = T.convert(r[i], col.type, undefined, false);
    });
    return { columns, rows };
  }

  // A derived table, (SELECT ...) alias, has columns of the types of the items it selects.
  derivedTables(tokens, tables, aliases, ctx) {
    for (let i = 0; i < tokens.length - 1; i++) {
      if (!isOp(tokens[i], '(') || !isWord(tokens[i + 1], 'SELECT')) continue;
      const close = findClose(tokens, i);
      const alias = isWord(tokens[close + 1], 'AS') ? tokens[close + 2] : tokens[close + 1];
      if (!alias || !((alias.k === 'word' && !KEYWORDS.has(alias.u)) || alias.k === 'ident') || aliases.has(alias.u)) continue;
      const inner = tokens.slice(i + 1, close);
      const items = selectItems(inner) || [];
      if (!items.length || items.some(it => it.star)) continue;
      const innerAliases = new Map(aliases);
      this.derivedTables(inner, tables, innerAliases, ctx);
      const columns = items.map(it => ({ name: (it.alias || it.tokens[it.tokens.length - 1].v).toUpperCase(), type: this.itemType(it.tokens, tables, ctx, innerAliases) }));
      aliases.set(alias.u, { columns: columns.filter(c => c.type) });
      i = close;
    }
  }

  findColumn(tables, name) {
    for (const t of tables) { const c = t.columns.find(x => x.name === name); if (c) return c; }
    return null;
  }

  // A column qualified by a table's name or alias takes its type from that table.
  itemType(tokens, tables, ctx, aliases = new Map()) {
    if (!tokens.length) return null;
    const first = tokens[0], last = tokens[tokens.length - 1];
    const whole = isOp(tokens[1], '(') && findClose(tokens, 1) === tokens.length - 1;
    if (tokens.length === 1 || (tokens.length === 3 && isOp(tokens[1], '.'))) {
      const owner = tokens.length === 3 && aliases.get(first.u);
      if (last.k === 'word' || last.k === 'ident') { const c = this.findColumn(owner ? [owner] : tables, last.u); return c ? c.type : null; }
      if (first.k === 'var') { const v = ctx.vars.get(first.u); return v ? v.type : null; }
      if (first.k === 'num') return Number.isInteger(first.v) && !(first.text || '').includes('.') ? { name: 'INT' } : { name: 'NUMERIC', prec: 18, scale: ((first.text || '').split('.')[1] || '').length };
      if (first.k === 'str') return { name: 'VARCHAR', len: Math.max(first.v.length, 1) };
      return null;
    }
    if (isWord(first, 'DBO') && isOp(tokens[1], '.')) return this.itemType(tokens.slice(2), tables, ctx, aliases);
    if (isOp(first, '-', '+')) return this.itemType(tokens.slice(1), tables, ctx, aliases);
    const parts = arithmeticParts(tokens);
    if (parts) {
      const types = parts.operands.map(o => this.itemType(o, tables, ctx, aliases));
      if (!types.every(Boolean)) return null;
      const cats = types.map(t => T.category(t));
      // string + string is a string, also when a part is NULL, as SQL Server types it.
      if (cats.every(c => c === 'string') && parts.ops.every(o => o === '+')) {
        const len = types.some(t => t.len < 0) ? -1 : Math.min(types.reduce((n, t) => n + t.len, 0), 4000);
        return { name: types.some(t => t.name.startsWith('N')) ? 'NVARCHAR' : 'VARCHAR', len };
      }
      if (cats.includes('date')) return { name: 'DATETIME' };
      if (cats.includes('string')) return null;
      if (cats.includes('float')) return { name: 'FLOAT' };
      // Numbers: decimal when a part is decimal, with the scale SQL Server's rules come near.
      if (cats.includes('decimal')) {
        const scales = types.map(t => t.scale || 0);
        let scale = parts.ops.includes('*') ? scales.reduce((a, b) => a + b, 0) : Math.max(...scales);
        if (parts.ops.includes('/')) scale = Math.max(scale, 6);
        return { name: 'DECIMAL', prec: 38, scale: Math.min(scale, 12) };
      }
      return { name: types.some(t => t.name === 'BIGINT') ? 'BIGINT' : 'INT' };
    }
    // A scalar subquery has the type of the one item it selects.
    if (isOp(first, '(') && findClose(tokens, 0) === tokens.length - 1 && isWord(tokens[1], 'SELECT')) {
      const inner = tokens.slice(2, -1);
      const end = Math.min(topLevelWord(inner, 0, inner.length, 'FROM'), topLevelOp(inner, 0, inner.length, ','));
      return isWord(inner[0], 'TOP', 'DISTINCT') ? null : this.itemType(inner.slice(0, end), tables, ctx, aliases);
    }
    if (!whole || first.k !== 'word') return null;
    const fn = this.functions.get(first.u);
    if (fn && fn.kind === 'scalar') return fn.returns;
    const inner = tokens.slice(2, -1);
    switch (first.u) {
      case 'CAST': { const at = topLevelWord(inner, 0, inner.length, 'AS'); return T.parseTypeText(inner.slice(at + 1).map(x => x.text || x.v).join(''), 'cast'); }
      case 'CONVERT': { const at = topLevelOp(inner, 0, inner.length, ','); return T.parseTypeText(inner.slice(0, at).map(x => x.text || x.v).join(''), 'cast'); }
      case 'COUNT': case 'LEN': case 'CHARINDEX': case 'DATEDIFF': case 'DATEPART': case 'YEAR': case 'MONTH': case 'DAY': case 'ISNUMERIC': return { name: 'INT' };
      case 'GETDATE': case 'DATEADD': return { name: 'DATETIME' };
      // ABS and ROUND give the type of the value they take.
      case 'SUM': case 'MAX': case 'MIN': case 'ISNULL': case 'COALESCE': case 'ABS': case 'ROUND': {
        const argEnd = topLevelOp(inner, 0, inner.length, ',');
        let arg = inner.slice(0, argEnd);
        if (isWord(arg[0], 'DISTINCT')) arg = arg.slice(1);
        const type = this.itemType(arg, tables, ctx, aliases);
        if (type && first.u === 'SUM' && T.category(type) === 'decimal') return { name: 'DECIMAL', prec: 38, scale: type.scale };
        return type;
      }
      default: return null;
    }
  }

  // ---- functions ----

  defineFunction(s) {
    this.functions.set(s.name, s);
    if (s.kind === 'scalar') alasql.fn['U_' + s.name] = (...args) => this.callScalar(s, args);
  }

  bindFunction(f, args) {
    const ctx = this.newContext({ identity: null, rowcount: 0 }, f.name, f.scope);
    f.params.forEach((p, i) => {
      // alasql passes a column of an unmatched outer-join row as undefined: that is NULL.
      const value = i < args.length ? T.convert(args[i] === undefined ? null : args[i], p.type) : this.paramDefault(f, p);
      ctx.vars.set(p.name, { type: p.type, value });
    });
    return ctx;
  }

  callScalar(f, args) {
    const ctx = this.bindFunction(f, args);
    this.runStatements(f.body, ctx);
    return T.convert(ctx.returnValue, f.returns);
  }

  // Runs a table-valued function into a table of its own; returns that table's name.
  fillTableFunction(call, ctx, scope) {
    const f = this.functions.get(call.name);
    const args = call.args.map(a => this.evaluate(a, ctx, scope));
    const fctx = this.bindFunction(f, args);
    if (f.kind === 'multi') {
      this.createTable(f.returnTable, f.columns, true);
      this.runStatements(f.body, fctx);
      const name = `TF_${++this.tvfCount}`;
      this.copyTable(f.returnTable, name);
      return name;
    }
    const result = this.query(f.select.tokens, fctx, f.select.scope, RECORDSET);
    const shaped = this.shape(result, f.select, fctx);
    const name = `TF_${++this.tvfCount}`;
    this.createTable(name, shaped.columns.map(c => ({ name: c.name.toUpperCase(), type: c.type })), true);
    db().tables[name].data = shaped.rows.map(r => Object.fromEntries(shaped.columns.map((c, i) => [c.name.toUpperCase(), r[i]])));
    return name;
  }

  copyTable(from, to) {
    const meta = this.tables.get(from);
    this.createTable(to, meta.columns.map(c => Object.assign({}, c, { identity: null })), true);
    db().tables[to].data = db().tables[from].data.map(r => Object.assign({}, r));
    return to;
  }
}

// ---- helpers on token lists ----

function topLevel(tokens, from, to, match) {
  let depth = 0;
  for (let i = from; i < to; i++) {
    const t = tokens[i];
    if (isOp(t, '(')) depth++;
    else if (isOp(t, ')')) depth--;
    else if (depth === 0 && match(t)) return i;
  }
  return -1;
}
// An expression split at its top-level arithmetic operators (outside brackets and CASE ... END),
// or null when it has none. A '+' or '-' after an operator or at the start is a sign.
function arithmeticParts(tokens) {
  const operands = [], ops = [];
  let depth = 0, cases = 0, start = 0;
  tokens.forEach((t, i) => {
    if (isOp(t, '(')) depth++;
    else if (isOp(t, ')')) depth--;
    else if (isWord(t, 'CASE')) cases++;
    else if (isWord(t, 'END') && cases > 0) cases--;
    else if (depth === 0 && cases === 0 && isOp(t, '+', '-', '*', '/', '%') && i > start && (tokens[i - 1].k !== 'op' || isOp(tokens[i - 1], ')'))) {
      operands.push(tokens.slice(start, i));
      ops.push(t.v);
      start = i + 1;
    }
  });
  if (!ops.length) return null;
  operands.push(tokens.slice(start));
  return { operands, ops };
}
const topLevelWord = (tokens, from, to, word) => { const i = topLevel(tokens, from, to, t => isWord(t, word)); return i < 0 ? to : i; };
const topLevelOp = (tokens, from, to, op) => { const i = topLevel(tokens, from, to, t => isOp(t, op)); return i < 0 ? to : i; };

function splitArgs(tokens, from, to) {
  const args = [];
  let start = from;
  for (;;) {
    const comma = topLevelOp(tokens, start, to, ',');
    if (comma > start) args.push(tokens.slice(start, comma));
    if (comma >= to) return args;
    start = comma + 1;
  }
}

const CLAUSE_WORDS = new Set(['FROM', 'INTO', 'WHERE', 'GROUP', 'ORDER', 'HAVING', 'UNION', 'EXCEPT', 'INTERSECT', 'OPTION', 'FOR']);

// The select list of a query's first SELECT: each item's tokens, its alias, or `star`.
function selectItems(tokens) {
  let i = tokens.findIndex(t => isWord(t, 'SELECT'));
  if (i < 0) return null;
  i++;
  while (isWord(tokens[i], 'DISTINCT', 'ALL')) i++;
  if (isWord(tokens[i], 'TOP')) {
    i++;
    if (isOp(tokens[i], '(')) i = findClose(tokens, i) + 1; else i++;
    if (isWord(tokens[i], 'PERCENT')) i++;
    if (isWord(tokens[i], 'WITH') && isWord(tokens[i + 1], 'TIES')) i += 2;
  }
  const end = topLevel(tokens, i, tokens.length, t => t.k === 'word' && CLAUSE_WORDS.has(t.u));
  const items = splitArgs(tokens, i, end < 0 ? tokens.length : end).map(item => {
    const n = item.length;
    if (n === 1 && isOp(item[0], '*')) return { star: true };
    if (n === 3 && isOp(item[2], '*')) return { star: true };
    if (n > 2 && ['word', 'ident', 'str'].includes(item[0].k) && isOp(item[1], '=')) return { tokens: item.slice(2), alias: item[0].v };
    if (n > 2 && isWord(item[n - 2], 'AS')) return { tokens: item.slice(0, n - 2), alias: item[n - 1].v };
    if (n > 1 && ['word', 'ident'].includes(item[n - 1].k) && !isOp(item[n - 2], '.') && !KEYWORDS.has(item[n - 1].u)) return { tokens: item.slice(0, n - 1), alias: item[n - 1].v };
    return { tokens: item, alias: null };
  });
  return items;
}

// SELECT @a = x, @b = y FROM ... as SELECT x AS A0, y AS A1 FROM ...
function assignmentSelect(tokens) {
  const selectAt = tokens.findIndex(t => isWord(t, 'SELECT'));
  const firstItem = tokens.findIndex((t, i) => i > selectAt && t.k === 'var');
  const end = topLevel(tokens, firstItem, tokens.length, t => t.k === 'word' && CLAUSE_WORDS.has(t.u));
  const targets = [];
  const out = tokens.slice(0, firstItem);
  splitArgs(tokens, firstItem, end < 0 ? tokens.length : end).forEach((item, i) => {
    if (item[0].k !== 'var' || !isOp(item[1], '=', '+=')) throw new SqlError('A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.', 141, 15);
    targets.push({ name: item[0].u, op: item[1].v });
    if (i > 0) out.push({ k: 'op', v: ',' });
    out.push({ k: 'op', v: '(' }, ...item.slice(2), { k: 'op', v: ')' }, { k: 'word', v: 'AS', u: 'AS' }, { k: 'ident', v: 'A' + i, u: 'A' + i });
  });
  if (end >= 0) out.push(...tokens.slice(end));
  return { tokens: out, targets };
}

// Tables named after FROM, JOIN, INTO, UPDATE, DELETE or a comma in a FROM list; .aliases pairs
// each with the names it goes by (its own and its alias), in the order they come.
function referencedTables(tokens, scope) {
  const names = [];
  names.aliases = [];
  for (let i = 0; i < tokens.length - 1; i++) {
    if (!isWord(tokens[i], 'FROM', 'JOIN', 'INTO', 'UPDATE', 'DELETE') && !isOp(tokens[i], ',')) continue;
    let j = i + 1;
    if (isWord(tokens[j], 'DBO') && isOp(tokens[j + 1], '.')) j += 2;
    const t = tokens[j];
    if (!t) continue;
    let name = null;
    if (t.k === 'temp') name = '#' + t.u;
    else if (t.k === 'var' && scope && scope.tableVars.has(t.u)) name = scope.tableVars.get(t.u);
    else if ((t.k === 'word' && !KEYWORDS.has(t.u)) || t.k === 'ident') name = t.u;
    if (name === null) continue;
    names.push(name);
    if (t.k !== 'var') names.aliases.push([t.u, name]);
    const alias = isWord(tokens[j + 1], 'AS') ? tokens[j + 2] : tokens[j + 1];
    if (alias && ((alias.k === 'word' && !KEYWORDS.has(alias.u)) || alias.k === 'ident')) names.aliases.push([alias.u, name]);
  }
  return names;
}

function dmlTarget(tokens, scope) {
  let i = 1;
  if (isWord(tokens[i], 'TOP')) i += isOp(tokens[i + 1], '(') ? findClose(tokens, i + 1) + 1 - i : 2;
  if (isWord(tokens[i], 'FROM')) i++;
  if (isWord(tokens[i], 'DBO') && isOp(tokens[i + 1], '.')) i += 2;
  const t = tokens[i];
  if (!t) throw new SqlError("Incorrect syntax near the end of the statement.", 102, 15);
  if (t.k === 'temp') return '#' + t.u;
  if (t.k === 'var') return scope.tableVars.get(t.u) || t.u;
  return t.u;
}

const word = v => ({ k: 'word', v, u: v });
const op = v => ({ k: 'op', v });
const ident = v => ({ k: 'ident', v, u: v });

// INSERT INTO t VALUES (...) names the columns, identity left out, as SQL Server fills them.
function withColumnList(s, meta) {
  if (s.withColumns) return s.withColumns;
  const tokens = s.tokens;
  const at = tokens.findIndex(t => isWord(t, 'VALUES'));
  if (at < 0 || isOp(tokens[at - 1], ')')) return (s.withColumns = tokens);
  const columns = meta.columns.filter(c => !c.identity).flatMap((c, i) => (i ? [op(','), ident(c.name)] : [ident(c.name)]));
  return (s.withColumns = [...tokens.slice(0, at), op('('), ...columns, op(')'), ...tokens.slice(at)]);
}

// The SELECT behind an UPDATE or DELETE: the target's row ids (and, for UPDATE, each SET
// expression) over the FROM clause, or the target alone, filtered by the WHERE clause.
function rowQuery(s, meta) {
  const tokens = s.tokens;
  let i = 1;
  const top = [];
  if (isWord(tokens[i], 'TOP')) {
    const end = isOp(tokens[i + 1], '(') ? findClose(tokens, i + 1) + 1 : i + 2;
    top.push(...tokens.slice(i, end));
    i = end;
  }
  if (s.verb === 'DELETE' && isWord(tokens[i], 'FROM')) i++;
  const targetStart = i;
  if (isWord(tokens[i], 'DBO') && isOp(tokens[i + 1], '.')) i += 2;
  const target = tokens[i++];
  const targetEnd = i;
  if (isWord(tokens[i], 'WITH') && isOp(tokens[i + 1], '(')) i = findClose(tokens, i + 1) + 1;
  const assignments = [];
  if (s.verb === 'UPDATE') {
    i++;
    const end = topLevel(tokens, i, tokens.length, t => isWord(t, 'FROM', 'WHERE', 'OPTION'));
    const setEnd = end < 0 ? tokens.length : end;
    for (const a of splitArgs(tokens, i, setEnd)) {
      const j = isOp(a[1], '.') ? 2 : 0;
      if (!a[j] || !isOp(a[j + 1], '=', '+=', '-=', '*=', '/=')) throw new SqlError(`Incorrect syntax near '${(a[j + 1] || a[0]).v}'.`, 102, 15);
      const column = a[j].u;
      if (!meta.columns.some(c => c.name === column)) throw new SqlError(`Invalid column name '${a[j].v}'.`, 207);
      let expr = a.slice(j + 2);
      if (a[j + 1].v !== '=') expr = [...a.slice(0, j + 1), op(a[j + 1].v[0]), op('('), ...expr, op(')')];
      assignments.push({ column, expr });
    }
    i = setEnd;
  }
  let from = tokens.slice(targetStart, targetEnd);
  if (isWord(tokens[i], 'FROM')) {
    const end = topLevel(tokens, i + 1, tokens.length, t => isWord(t, 'WHERE', 'OPTION'));
    from = tokens.slice(i + 1, end < 0 ? tokens.length : end);
    i = end < 0 ? tokens.length : end;
  }
  const out = [word('SELECT'), ...top, target, op('.'), ident('__RID'), word('AS'), ident('__K')];
  assignments.forEach((a, n) => out.push(op(','), op('('), ...a.expr, op(')'), word('AS'), ident('__V' + n)));
  out.push(word('FROM'), ...from);
  if (isWord(tokens[i], 'WHERE')) out.push(...tokens.slice(i, topLevelWordEnd(tokens, i + 1, 'OPTION')));
  return { tokens: out, assignments };
}
const topLevelWordEnd = (tokens, from, w) => { const i = topLevel(tokens, from, tokens.length, t => isWord(t, w)); return i < 0 ? tokens.length : i; };

function inferType(values) {
  let type = null;
  for (const v of values) {
    const t = T.typeOfValue(v);
    if (!t) continue;
    if (!type) { type = t; continue; }
    if (type.name === t.name) continue;
    const nums = ['BIT', 'INT', 'BIGINT', 'FLOAT'];
    if (nums.includes(type.name) && nums.includes(t.name)) type = nums.indexOf(t.name) > nums.indexOf(type.name) ? t : type;
    else type = { name: 'NVARCHAR', len: 4000 };
  }
  return type || { name: 'INT' };
}

function translateError(e) {
  const m = /Table does not exist: (\S+)|Column does not exist: (\S+)|Cannot read propert/.exec(e.message);
  if (m && m[1]) return new SqlError(`Invalid object name '${m[1]}'.`, 208);
  if (m && m[2]) return new SqlError(`Invalid column name '${m[2]}'.`, 207);
  return new SqlError(e.message, 50000, 16);
}

module.exports = { Engine, SqlError };
