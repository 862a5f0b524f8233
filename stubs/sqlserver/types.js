'use strict';
// Part of the SQL Server stand-in: SQL Server's data types, the conversions between them, the
// comparison and arithmetic rules of its default case-insensitive collation, and the built-in
// functions that the project's SQL calls. Dates are JS Dates whose UTC fields hold the wall-clock
// time; bit values are 0 and 1.

class SqlError extends Error {
  constructor(message, number = 50000, cls = 16, state = 1) {
    super(message);
    this.number = number;
    this.cls = cls;
    this.state = state;
  }
}

const INT_TYPES = { TINYINT: [0, 255], SMALLINT: [-32768, 32767], INT: [-2147483648, 2147483647], INTEGER: [-2147483648, 2147483647], BIGINT: [-9223372036854775808, 9223372036854775807] };
const DEC_TYPES = new Set(['DECIMAL', 'NUMERIC', 'MONEY', 'SMALLMONEY']);
const FLOAT_TYPES = new Set(['FLOAT', 'REAL']);
const DATE_TYPES = new Set(['DATETIME', 'SMALLDATETIME', 'DATE', 'DATETIME2']);
const STRING_TYPES = new Set(['CHAR', 'VARCHAR', 'NCHAR', 'NVARCHAR', 'TEXT', 'NTEXT', 'SYSNAME', 'UNIQUEIDENTIFIER', 'XML']);

function category(type) {
  if (!type) return null;
  const n = type.name;
  if (n in INT_TYPES) return 'int';
  if (n === 'BIT') return 'bit';
  if (DEC_TYPES.has(n)) return 'decimal';
  if (FLOAT_TYPES.has(n)) return 'float';
  if (DATE_TYPES.has(n)) return 'date';
  if (STRING_TYPES.has(n)) return 'string';
  throw new SqlError(`Column, parameter, or variable : Cannot find data type ${n}.`, 2715);
}

// A type from its name and the numbers in brackets; `context` 'cast' gives a string 30 characters
// when no length is written, elsewhere 1, as SQL Server does.
function makeType(name, args, context) {
  name = name.toUpperCase();
  if (name === 'INTEGER') name = 'INT';
  const type = { name };
  const cat = category(type);
  if (cat === 'string') {
    if (args && args[0] === 'MAX') type.len = -1;
    else if (args && args.length) type.len = Number(args[0]);
    else if (name === 'TEXT' || name === 'NTEXT' || name === 'XML') type.len = -1;
    else if (name === 'SYSNAME') type.len = 128;
    else if (name === 'UNIQUEIDENTIFIER') type.len = 36;
    else type.len = context === 'cast' ? 30 : 1;
  } else if (cat === 'decimal') {
    if (name === 'MONEY' || name === 'SMALLMONEY') { type.prec = 19; type.scale = 4; } else {
      type.prec = args && args.length ? Number(args[0]) : 18;
      type.scale = args && args.length > 1 ? Number(args[1]) : 0;
    }
  } else if (name === 'REAL') type.name = 'REAL';
  return type;
}

const isNull = v => v === null || v === undefined || (typeof v === 'number' && isNaN(v));

function conversionError(value, type) {
  const what = typeof value === 'string' ? `varchar value '${value}'` : `value '${value}'`;
  return new SqlError(`Conversion failed when converting the ${what} to data type ${type}.`, 245);
}

function toNumber(v, target = 'int') {
  if (isNull(v)) return null;
  if (typeof v === 'number') return v;
  if (typeof v === 'boolean') return v ? 1 : 0;
  if (v instanceof Date) return (v.getTime() - BASE) / DAY;
  const s = String(v).trim();
  if (s === '') {
    if (target === 'decimal') throw new SqlError('Error converting data type varchar to numeric.', 8114);
    return 0;
  }
  if (target === 'int' ? /^[+-]?\d+$/.test(s) : /^[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?$/.test(s)) return Number(s);
  if (target === 'decimal') throw new SqlError('Error converting data type varchar to numeric.', 8114);
  throw conversionError(s, target === 'int' ? 'int' : 'float');
}

const DAY = 86400000;
const BASE = Date.UTC(1900, 0, 1);
const MONTHS = ['JAN', 'FEB', 'MAR', 'APR', 'MAY', 'JUN', 'JUL', 'AUG', 'SEP', 'OCT', 'NOV', 'DEC'];

function buildDate(y, m, d, h = 0, mi = 0, s = 0, ms = 0, text) {
  if (y < 100) y += y < 50 ? 2000 : 1900;
  const date = new Date(Date.UTC(y, m - 1, d, h, mi, s, ms));
  if (date.getUTCFullYear() !== y || date.getUTCMonth() !== m - 1 || date.getUTCDate() !== d || h > 23 || mi > 59 || s > 59) {
    throw new SqlError('Conversion failed when converting date and/or time from character string.', 241);
  }
  return date;
}

function parseTime(rest) {
  const t = /^\s*(?:T|\s)?\s*(\d{1,2}):(\d{2})(?::(\d{2})(?:[.:](\d{1,3})\d*)?)?\s*(AM|PM)?\s*$/i.exec(rest);
  if (!rest.trim()) return [0, 0, 0, 0];
  if (!t) return null;
  let h = Number(t[1]);
  if (t[5]) { if (h === 12) h = 0; if (t[5].toUpperCase() === 'PM') h += 12; }
  return [h, Number(t[2]), Number(t[3] || 0), Number((t[4] || '0').padEnd(3, '0'))];
}

// Strings as SQL Server takes them under a British login (day before month), or with style 101
// or 110 month before day.
function parseDate(text, style) {
  const s = String(text).trim();
  if (s === '') return new Date(BASE);
  let m, date, rest;
  if ((m = /^(\d{4})-(\d{1,2})-(\d{1,2})(.*)$/.exec(s)) || (m = /^(\d{4})\/(\d{1,2})\/(\d{1,2})(.*)$/.exec(s))) {
    date = [Number(m[1]), Number(m[2]), Number(m[3])]; rest = m[4];
  } else if ((m = /^(\d{4})(\d{2})(\d{2})(.*)$/.exec(s))) {
    date = [Number(m[1]), Number(m[2]), Number(m[3])]; rest = m[4];
  } else if ((m = /^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})(.*)$/.exec(s))) {
    const mdy = style === 101 || style === 110 || style === 1 || style === 10;
    date = mdy ? [Number(m[3]), Number(m[1]), Number(m[2])] : [Number(m[3]), Number(m[2]), Number(m[1])]; rest = m[4];
  } else if ((m = /^([A-Za-z]{3,})\s+(\d{1,2}),?\s+(\d{4})(.*)$/.exec(s)) && MONTHS.includes(m[1].slice(0, 3).toUpperCase())) {
    date = [Number(m[3]), MONTHS.indexOf(m[1].slice(0, 3).toUpperCase()) + 1, Number(m[2])]; rest = m[4];
  } else if ((m = /^(\d{1,2})[\s-]+([A-Za-z]{3,})[\s-]+(\d{2,4})(.*)$/.exec(s)) && MONTHS.includes(m[2].slice(0, 3).toUpperCase())) {
    date = [Number(m[3]), MONTHS.indexOf(m[2].slice(0, 3).toUpperCase()) + 1, Number(m[1])]; rest = m[4];
  } else if ((m = /^(\d{1,2}):(\d{2}).*$/.exec(s))) {
    date = [1900, 1, 1]; rest = s;
  }
  const time = date && parseTime(rest);
  if (!time) throw new SqlError('Conversion failed when converting date and/or time from character string.', 241);
  return buildDate(date[0], date[1], date[2], ...time);
}

function toDate(v, style) {
  if (isNull(v)) return null;
  if (v instanceof Date) return v;
  if (typeof v === 'number') return new Date(BASE + v * DAY);
  return parseDate(v, style);
}

const p2 = n => String(n).padStart(2, '0');

function formatDate(d, style) {
  const y = d.getUTCFullYear(), mo = d.getUTCMonth() + 1, da = d.getUTCDate();
  const h = d.getUTCHours(), mi = d.getUTCMinutes(), s = d.getUTCSeconds(), ms = d.getUTCMilliseconds();
  const mon = MONTHS[mo - 1][0] + MONTHS[mo - 1].slice(1).toLowerCase();
  const h12 = (h % 12) || 12, ampm = h < 12 ? 'AM' : 'PM';
  const yy = p2(y % 100), time = `${p2(h)}:${p2(mi)}:${p2(s)}`;
  switch (style) {
    case 1: return `${p2(mo)}/${p2(da)}/${yy}`;
    case 101: return `${p2(mo)}/${p2(da)}/${y}`;
    case 3: return `${p2(da)}/${p2(mo)}/${yy}`;
    case 103: return `${p2(da)}/${p2(mo)}/${y}`;
    case 104: return `${p2(da)}.${p2(mo)}.${y}`;
    case 105: return `${p2(da)}-${p2(mo)}-${y}`;
    case 106: return `${p2(da)} ${mon} ${y}`;
    case 107: return `${mon} ${p2(da)}, ${y}`;
    case 8: case 108: return time;
    case 110: return `${p2(mo)}-${p2(da)}-${y}`;
    case 111: return `${y}/${p2(mo)}/${p2(da)}`;
    case 112: return `${y}${p2(mo)}${p2(da)}`;
    case 23: return `${y}-${p2(mo)}-${p2(da)}`;
    case 113: return `${p2(da)} ${mon} ${y} ${time}:${String(ms).padStart(3, '0')}`;
    case 120: return `${y}-${p2(mo)}-${p2(da)} ${time}`;
    case 121: return `${y}-${p2(mo)}-${p2(da)} ${time}.${String(ms).padStart(3, '0')}`;
    case 126: return `${y}-${p2(mo)}-${p2(da)}T${time}` + (ms ? '.' + String(ms).padStart(3, '0') : '');
    default: return `${mon} ${String(da).padStart(2, ' ')} ${y} ${String(h12).padStart(2, ' ')}:${p2(mi)}${ampm}`;
  }
}

function numberText(n) {
  if (Number.isInteger(n)) return n.toLocaleString('en-US', { useGrouping: false, maximumFractionDigits: 0 });
  return String(Number(n.toPrecision(15)));
}

function toStringValue(v, style) {
  if (isNull(v)) return null;
  if (typeof v === 'string') return v;
  if (v instanceof Date) return formatDate(v, style);
  if (typeof v === 'boolean') return v ? '1' : '0';
  return numberText(v);
}

function roundTo(n, scale) {
  const f = Math.pow(10, scale);
  return Math.round((n + (n >= 0 ? 1e-9 : -1e-9) / f) * f) / f;
}

// Converts a value to a type as CAST does; `truncate` cuts strings to the type's length.
function convert(v, type, style, truncate = true) {
  if (isNull(v) || !type) return isNull(v) ? null : v;
  switch (category(type)) {
    case 'int': {
      let n = typeof v === 'number' ? Math.trunc(v) : toNumber(v, typeof v === 'string' ? 'int' : 'float');
      n = Math.trunc(n);
      const range = INT_TYPES[type.name];
      if (n < range[0] || n > range[1]) throw new SqlError(`Arithmetic overflow error converting expression to data type ${type.name.toLowerCase()}.`, 8115);
      return n;
    }
    case 'bit': {
      if (typeof v === 'string') {
        const s = v.trim().toUpperCase();
        if (s === 'TRUE') return 1;
        if (s === 'FALSE') return 0;
      }
      return toNumber(v, 'float') !== 0 ? 1 : 0;
    }
    case 'decimal': return roundTo(toNumber(v, 'decimal'), type.scale);
    case 'float': return toNumber(v, 'float');
    case 'date': {
      const d = toDate(v, style);
      if (type.name === 'DATE') return new Date(Date.UTC(d.getUTCFullYear(), d.getUTCMonth(), d.getUTCDate()));
      return d;
    }
    default: {
      const s = toStringValue(v, style);
      return truncate && type.len > 0 && s.length > type.len ? s.slice(0, type.len) : s;
    }
  }
}

// The type SQL Server gives a value of unknown origin.
function typeOfValue(v) {
  if (isNull(v)) return null;
  if (typeof v === 'boolean') return { name: 'BIT' };
  if (v instanceof Date) return { name: 'DATETIME' };
  if (typeof v === 'number') {
    if (Number.isInteger(v)) return { name: Math.abs(v) <= 2147483647 ? 'INT' : 'BIGINT' };
    return { name: 'FLOAT' };
  }
  return { name: 'NVARCHAR', len: 4000 };
}

// Comparison under the default collation: case and trailing blanks are ignored; a number or a
// date on one side converts the other side to it.
function comparable(a, b) {
  if (typeof a === 'boolean') a = a ? 1 : 0;
  if (typeof b === 'boolean') b = b ? 1 : 0;
  if (a instanceof Date || b instanceof Date) return [toDate(a).getTime(), toDate(b).getTime()];
  if (typeof a === 'number' || typeof b === 'number') return [toNumber(a, 'float'), toNumber(b, 'float')];
  return [String(a).replace(/ +$/, '').toUpperCase(), String(b).replace(/ +$/, '').toUpperCase()];
}

function cmp(op, a, b) {
  if (isNull(a) || isNull(b)) return undefined;
  const [x, y] = comparable(a, b);
  switch (op) {
    case '=': return x === y;
    case '<>': case '!=': return x !== y;
    case '<': case '!>': return op === '<' ? x < y : x <= y;
    case '>': case '!<': return op === '>' ? x > y : x >= y;
    case '<=': return x <= y;
    case '>=': return x >= y;
  }
  throw new Error('operator ' + op);
}

function arith(op, a, b) {
  if (isNull(a) || isNull(b)) return null;
  if (op === '+' && typeof a === 'string' && typeof b === 'string') return a + b;
  if (a instanceof Date && (op === '+' || op === '-')) return new Date(a.getTime() + (op === '+' ? 1 : -1) * toNumber(b, 'float') * DAY);
  if (b instanceof Date && op === '+') return new Date(b.getTime() + toNumber(a, 'float') * DAY);
  const x = toNumber(a, 'float'), y = toNumber(b, 'float');
  switch (op) {
    case '+': return x + y;
    case '-': return x - y;
    case '*': return x * y;
    case '/': if (y === 0) throw new SqlError('Divide by zero error encountered.', 8134); return x / y;
    case '%': if (y === 0) throw new SqlError('Divide by zero error encountered.', 8134); return x % y;
  }
  throw new Error('operator ' + op);
}

function likeRegex(pattern) {
  let re = '';
  for (let i = 0; i < pattern.length; i++) {
    const c = pattern[i];
    if (c === '%') re += '[\\s\\S]*';
    else if (c === '_') re += '[\\s\\S]';
    else if (c === '[') {
      const end = pattern.indexOf(']', i + 2);
      if (end < 0) { re += '\\['; continue; }
      let body = pattern.slice(i + 1, end);
      const negate = body[0] === '^';
      if (negate) body = body.slice(1);
      re += '[' + (negate ? '^' : '') + body.replace(/[\\\]]/g, '\\$&') + ']';
      i = end;
    } else re += c.replace(/[.*+?^${}()|\\\]]/g, '\\$&');
  }
  return new RegExp('^' + re + '$', 'i');
}

function like(value, pattern, not) {
  if (isNull(value) || isNull(pattern)) return undefined;
  const r = likeRegex(toStringValue(pattern).replace(/ +$/, '')).test(toStringValue(value).replace(/ +$/, ''));
  return not ? !r : r;
}

function inList(value, list, not) {
  if (isNull(value)) return undefined;
  let unknown = false;
  for (const item of list) {
    const r = cmp('=', value, item);
    if (r === true) return !not;
    if (r === undefined) unknown = true;
  }
  return unknown ? undefined : !!not;
}

const DATEPARTS = {
  YEAR: 'y', YY: 'y', YYYY: 'y', QUARTER: 'q', QQ: 'q', Q: 'q', MONTH: 'm', MM: 'm', M: 'm', DAYOFYEAR: 'dy', DY: 'dy', Y: 'dy',
  DAY: 'd', DD: 'd', D: 'd', WEEK: 'wk', WK: 'wk', WW: 'wk', WEEKDAY: 'dw', DW: 'dw', HOUR: 'h', HH: 'h', MINUTE: 'mi', MI: 'mi', N: 'mi',
  SECOND: 's', SS: 's', S: 's', MILLISECOND: 'ms', MS: 'ms',
};

function datePart(part) {
  const p = DATEPARTS[String(part).toUpperCase()];
  if (!p) throw new SqlError(`'${part}' is not a recognized datepart option.`, 155);
  return p;
}

function dateAdd(part, n, d) {
  if (isNull(n) || isNull(d)) return null;
  d = toDate(d); n = Math.trunc(toNumber(n, 'float'));
  const r = new Date(d.getTime());
  switch (datePart(part)) {
    case 'y': r.setUTCFullYear(r.getUTCFullYear() + n); break;
    case 'q': return dateAdd('mm', n * 3, d);
    case 'm': {
      const day = r.getUTCDate();
      r.setUTCDate(1); r.setUTCMonth(r.getUTCMonth() + n);
      const last = new Date(Date.UTC(r.getUTCFullYear(), r.getUTCMonth() + 1, 0)).getUTCDate();
      r.setUTCDate(Math.min(day, last));
      break;
    }
    case 'wk': return new Date(d.getTime() + n * 7 * DAY);
    case 'h': return new Date(d.getTime() + n * 3600000);
    case 'mi': return new Date(d.getTime() + n * 60000);
    case 's': return new Date(d.getTime() + n * 1000);
    case 'ms': return new Date(d.getTime() + n);
    default: return new Date(d.getTime() + n * DAY);
  }
  return r;
}

function dateDiff(part, a, b) {
  if (isNull(a) || isNull(b)) return null;
  a = toDate(a); b = toDate(b);
  const days = x => Math.floor(x.getTime() / DAY);
  switch (datePart(part)) {
    case 'y': return b.getUTCFullYear() - a.getUTCFullYear();
    case 'q': return (b.getUTCFullYear() - a.getUTCFullYear()) * 4 + Math.floor(b.getUTCMonth() / 3) - Math.floor(a.getUTCMonth() / 3);
    case 'm': return (b.getUTCFullYear() - a.getUTCFullYear()) * 12 + b.getUTCMonth() - a.getUTCMonth();
    case 'wk': return Math.floor((days(b) + 4) / 7) - Math.floor((days(a) + 4) / 7);
    case 'h': return Math.floor(b.getTime() / 3600000) - Math.floor(a.getTime() / 3600000);
    case 'mi': return Math.floor(b.getTime() / 60000) - Math.floor(a.getTime() / 60000);
    case 's': return Math.floor(b.getTime() / 1000) - Math.floor(a.getTime() / 1000);
    case 'ms': return b.getTime() - a.getTime();
    default: return days(b) - days(a);
  }
}

function datePartOf(part, d) {
  if (isNull(d)) return null;
  d = toDate(d);
  switch (datePart(part)) {
    case 'y': return d.getUTCFullYear();
    case 'q': return Math.floor(d.getUTCMonth() / 3) + 1;
    case 'm': return d.getUTCMonth() + 1;
    case 'dy': return dateDiff('dd', new Date(Date.UTC(d.getUTCFullYear(), 0, 1)), d) + 1;
    case 'wk': return dateDiff('wk', new Date(Date.UTC(d.getUTCFullYear(), 0, 1)), d) + 1;
    case 'dw': return d.getUTCDay() + 1;
    case 'h': return d.getUTCHours();
    case 'mi': return d.getUTCMinutes();
    case 's': return d.getUTCSeconds();
    case 'ms': return d.getUTCMilliseconds();
    default: return d.getUTCDate();
  }
}

const DAY_NAMES = ['Sunday', 'Monday', 'Tuesday', 'Wednesday', 'Thursday', 'Friday', 'Saturday'];
const MONTH_NAMES = ['January', 'February', 'March', 'April', 'May', 'June', 'July', 'August', 'September', 'October', 'November', 'December'];

function now() {
  const d = new Date();
  return new Date(Date.UTC(d.getFullYear(), d.getMonth(), d.getDate(), d.getHours(), d.getMinutes(), d.getSeconds(), d.getMilliseconds()));
}

const str = v => (isNull(v) ? null : toStringValue(v));

// Built-in functions, called from SQL as T_<name>.
const functions = {
  ISNULL: (a, b) => (isNull(a) ? (isNull(b) ? null : b) : a),
  COALESCE: (...args) => { for (const a of args) if (!isNull(a)) return a; return null; },
  NULLIF: (a, b) => (cmp('=', a, b) === true ? null : a),
  GETDATE: now,
  LEN: s => (isNull(s) ? null : str(s).replace(/ +$/, '').length),
  DATALENGTH: s => (isNull(s) ? null : str(s).length * 2),
  LTRIM: s => (isNull(s) ? null : str(s).replace(/^ +/, '')),
  RTRIM: s => (isNull(s) ? null : str(s).replace(/ +$/, '')),
  TRIM: s => (isNull(s) ? null : str(s).trim()),
  UPPER: s => (isNull(s) ? null : str(s).toUpperCase()),
  LOWER: s => (isNull(s) ? null : str(s).toLowerCase()),
  SUBSTRING: (s, start, len) => {
    if (isNull(s) || isNull(start) || isNull(len)) return null;
    s = str(s); start = toNumber(start); len = toNumber(len);
    const from = Math.max(start - 1, 0), to = Math.max(start - 1 + len, 0);
    return s.slice(from, to);
  },
  LEFT: (s, n) => (isNull(s) || isNull(n) ? null : str(s).slice(0, Math.max(toNumber(n), 0))),
  RIGHT: (s, n) => (isNull(s) || isNull(n) ? null : (toNumber(n) <= 0 ? '' : str(s).slice(-toNumber(n)))),
  CHARINDEX: (find, s, start) => {
    if (isNull(find) || isNull(s)) return null;
    const from = isNull(start) ? 0 : Math.max(toNumber(start) - 1, 0);
    return str(s).toUpperCase().indexOf(str(find).toUpperCase(), from) + 1;
  },
  PATINDEX: (pattern, s) => {
    if (isNull(pattern) || isNull(s)) return null;
    const body = likeRegex(str(pattern)).source.slice(1, -1).replace(/^\[\\s\\S\]\*/, '').replace(/\[\\s\\S\]\*$/, '');
    const m = new RegExp(body, 'i').exec(str(s));
    return m ? m.index + 1 : 0;
  },
  REPLACE: (s, find, rep) => {
    if (isNull(s) || isNull(find) || isNull(rep)) return null;
    if (str(find) === '') return str(s);
    return str(s).replace(new RegExp(str(find).replace(/[.*+?^${}()|[\]\\]/g, '\\$&'), 'gi'), () => str(rep));
  },
  REPLICATE: (s, n) => (isNull(s) || isNull(n) ? null : str(s).repeat(Math.max(toNumber(n), 0))),
  SPACE: n => (isNull(n) ? null : ' '.repeat(Math.max(toNumber(n), 0))),
  REVERSE: s => (isNull(s) ? null : [...str(s)].reverse().join('')),
  STUFF: (s, start, len, ins) => {
    if (isNull(s) || isNull(start) || isNull(len)) return null;
    s = str(s);
    return s.slice(0, toNumber(start) - 1) + (isNull(ins) ? '' : str(ins)) + s.slice(toNumber(start) - 1 + toNumber(len));
  },
  CHAR: n => (isNull(n) ? null : String.fromCharCode(toNumber(n))),
  NCHAR: n => (isNull(n) ? null : String.fromCharCode(toNumber(n))),
  ASCII: s => (isNull(s) || str(s) === '' ? null : str(s).charCodeAt(0)),
  STR: (n, len = 10, dec = 0) => {
    if (isNull(n)) return null;
    const s = toNumber(n, 'float').toFixed(toNumber(dec));
    return s.length > len ? '*'.repeat(len) : s.padStart(len, ' ');
  },
  ABS: n => (isNull(n) ? null : Math.abs(toNumber(n, 'float'))),
  ROUND: (n, d = 0, trunc) => {
    if (isNull(n)) return null;
    n = toNumber(n, 'float'); d = toNumber(d);
    if (!isNull(trunc) && toNumber(trunc) !== 0) { const f = Math.pow(10, d); return Math.trunc(n * f) / f; }
    return roundTo(n, d);
  },
  FLOOR: n => (isNull(n) ? null : Math.floor(toNumber(n, 'float'))),
  CEILING: n => (isNull(n) ? null : Math.ceil(toNumber(n, 'float'))),
  POWER: (a, b) => (isNull(a) || isNull(b) ? null : Math.pow(toNumber(a, 'float'), toNumber(b, 'float'))),
  SIGN: n => (isNull(n) ? null : Math.sign(toNumber(n, 'float'))),
  ISNUMERIC: s => {
    if (isNull(s)) return 0;
    if (typeof s === 'number') return 1;
    return /^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?\s*$/.test(String(s)) ? 1 : 0;
  },
  ISDATE: s => { try { return isNull(s) || String(s).trim() === '' ? 0 : (parseDate(s), 1); } catch (e) { return 0; } },
  DATEADD: dateAdd,
  DATEDIFF: dateDiff,
  DATEPART: datePartOf,
  DATENAME: (part, d) => {
    if (isNull(d)) return null;
    const p = datePart(part);
    if (p === 'm') return MONTH_NAMES[toDate(d).getUTCMonth()];
    if (p === 'dw') return DAY_NAMES[toDate(d).getUTCDay()];
    return String(datePartOf(part, d));
  },
  YEAR: d => datePartOf('yy', d),
  MONTH: d => datePartOf('mm', d),
  DAY: d => datePartOf('dd', d),
  NEWID: () => require('crypto').randomUUID().toUpperCase(),
  CAST: (v, typeText) => convert(v, parseTypeText(typeText, 'cast'), undefined),
  CONVERT: (typeText, v, style) => {
    const type = parseTypeText(typeText, 'cast');
    const s = isNull(style) ? undefined : toNumber(style);
    return convert(v, type, s);
  },
};

const typeCache = new Map();
function parseTypeText(text, context) {
  const key = text + '|' + context;
  if (!typeCache.has(key)) {
    const m = /^\s*([A-Za-z_]+)\s*(?:\(\s*([^)]*)\))?\s*$/.exec(text);
    if (!m) throw new SqlError(`Cannot find data type ${text}.`, 2715);
    const args = m[2] ? m[2].split(',').map(s => s.trim().toUpperCase()) : null;
    typeCache.set(key, makeType(m[1], args, context));
  }
  return typeCache.get(key);
}

module.exports = {
  SqlError, makeType, category, convert, toNumber, toDate, toStringValue, typeOfValue, isNull,
  cmp, arith, like, inList, functions, parseTypeText, formatDate, now,
};
